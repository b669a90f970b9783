/*
 * Connects a Valheim BepInEx plugin to two optional companion plugins and sets up its own
 * configuration and Harmony patches. On Awake the plugin stores its logger, binds recipe costs
 * plus an interval and a storage cap for each of five tiers, then applies every Harmony patch in
 * its assembly. Each compat class finds its companion by GUID the first time IsAvailable is read,
 * resolves two public static methods by reflection and caches them. Its wrapper methods then
 * return 0 when the companion is absent, the arguments are rejected, the call throws or the result
 * is not an int.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ArcadeStoneGenerator
{
    // ==========================================
    // ArcadeDrawers Compatibility Layer
    // ==========================================
    public static class ArcadeDrawersCompat
    {
        /// <summary>
        /// Must equal the companion's key in Chainloader.PluginInfos exactly; the same literal
        /// appears in the BepInDependency attribute on the plugin class.
        /// </summary>
        private const string ArcadeDrawersGuid = "arcade.valheim.arcadedrawers";
        /// <summary>
        /// Set to true before detection starts, so detection runs at most once per session; a
        /// lookup that failed or threw leaves _isAvailable false for good.
        /// </summary>
        private static bool _initialized;
        private static bool _isAvailable;
        /// <summary>
        /// Cached MethodInfos, null until detection resolves them; one can stay set even when the
        /// other was not found.
        /// </summary>
        private static System.Reflection.MethodInfo _craftCountMethod;
        private static System.Reflection.MethodInfo _takeForCraftMethod;

        /// <summary>
        /// Reading this property is what triggers detection, so the first caller pays for the
        /// reflection and later calls return the cached flag.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                EnsureInitialized();
                return _isAvailable;
            }
        }

        private static void EnsureInitialized()
        {
            if (_initialized) return;
            _initialized = true;

            try
            {
                // ContainsKey is checked before indexing, so a missing companion falls through to
                // _isAvailable = false without throwing.
                if (BepInEx.Bootstrap.Chainloader.PluginInfos != null && BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(ArcadeDrawersGuid))
                {
                    var pluginInfo = BepInEx.Bootstrap.Chainloader.PluginInfos[ArcadeDrawersGuid];
                    if (pluginInfo != null && pluginInfo.Instance != null)
                    {
                        // The type is looked up in the assembly of the running companion instance,
                        // so this plugin needs no compile-time reference to it.
                        System.Reflection.Assembly drawerAsm = pluginInfo.Instance.GetType().Assembly;
                        Type networkType = drawerAsm.GetType("ArcadeDrawers.DrawerNetwork");
                        if (networkType != null)
                        {
                            // GetMethod matches the exact parameter list given, so an overload
                            // with other parameter types is not picked up. The return type is not
                            // checked, which is why the wrappers test for an int result.
                            _craftCountMethod = networkType.GetMethod("CraftCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                            _takeForCraftMethod = networkType.GetMethod("TakeForCraft", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string), typeof(int) }, null);

                            // Both methods are required; if only one resolves, the whole
                            // integration stays off, although that one MethodInfo remains cached.
                            if (_craftCountMethod != null && _takeForCraftMethod != null)
                            {
                                _isAvailable = true;
                                ArcadeStoneGeneratorPlugin.Log?.LogInfo("ArcadeDrawers detected! Integrated seamless drawer crafting/upgrading support.");
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any reflection failure here is logged once and leaves the integration disabled.
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("ArcadeDrawers reflection check failed: " + ex.Message);
            }
            _isAvailable = false;
        }

        /// <summary>
        /// Returns the count reported by the companion's CraftCount for itemName, or 0 when
        /// unavailable, when the name is null or empty, on an exception, or when the result is not
        /// an int.
        /// </summary>
        public static int GetDrawerItemCount(string itemName)
        {
            if (!IsAvailable || string.IsNullOrEmpty(itemName) || _craftCountMethod == null)
                return 0;

            try
            {
                // The target is null because the method is static. Exceptions raised inside the
                // invoked method arrive wrapped in TargetInvocationException, so the logged
                // Message is the wrapper's text.
                object result = _craftCountMethod.Invoke(null, new object[] { itemName });
                if (result is int count) return count;
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to query DrawerNetwork.CraftCount: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Passes itemName and amount to TakeForCraft and returns the int it reports. An amount of
        /// 0 or less returns 0 without calling the companion at all.
        /// </summary>
        public static int TakeFromDrawers(string itemName, int amount)
        {
            if (!IsAvailable || amount <= 0 || string.IsNullOrEmpty(itemName) || _takeForCraftMethod == null)
                return 0;

            try
            {
                object result = _takeForCraftMethod.Invoke(null, new object[] { itemName, amount });
                if (result is int taken) return taken;
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to call DrawerNetwork.TakeForCraft: " + ex.Message);
            }
            return 0;
        }
    }

    /// <summary>
    /// The soft dependency makes BepInEx load ArcadeDrawers first when it is installed without
    /// requiring it, and BepInProcess limits loading to the client and dedicated server
    /// executables.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("arcade.valheim.arcadedrawers", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    public class ArcadeStoneGeneratorPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "arcade.valheim.arcadestonegenerator";
        public const string PluginName = "ArcadeStoneGenerator";
        public const string PluginVersion = "1.2.0";

        /// <summary>
        /// Kept so OnDestroy can remove the patches registered under this plugin's GUID.
        /// </summary>
        private Harmony _harmony;

        /// <summary>
        /// Public statics read by other code; they stay null until InitConfig runs in Awake.
        /// </summary>
        public static ConfigEntry<int> ReqPlaceableHardRock;
        public static ConfigEntry<int> ReqThunderstone;
        public static ConfigEntry<int> ReqCoal;
        public static ConfigEntry<int> ReqStone;

        public static ConfigEntry<float> Tier1Interval;
        public static ConfigEntry<int> Tier1Storage;

        public static ConfigEntry<float> Tier2Interval;
        public static ConfigEntry<int> Tier2Storage;

        public static ConfigEntry<float> Tier3Interval;
        public static ConfigEntry<int> Tier3Storage;

        public static ConfigEntry<float> Tier4Interval;
        public static ConfigEntry<int> Tier4Storage;

        public static ConfigEntry<float> Tier5Interval;
        public static ConfigEntry<int> Tier5Storage;

        /// <summary>
        /// Null until Awake assigns it, which is why the compat classes log through Log?.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;
            // Config is bound before patching so the entries exist before any patched method can
            // read them.
            InitConfig();
            _harmony = new Harmony(PluginGuid);
            try
            {
                // PatchAll applies every Harmony patch class in this assembly; if it throws, the
                // error is logged and the plugin stays loaded.
                _harmony.PatchAll(typeof(ArcadeStoneGeneratorPlugin).Assembly);
                Log.LogInfo($"ArcadeStoneGenerator v{PluginVersion} loaded and patches applied!");
            }
            catch (Exception ex)
            {
                Log.LogError($"ArcadeStoneGenerator failed to patch: {ex}");
            }
        }

        private void InitConfig()
        {
            // These older Generation keys are still bound only so their stored values can seed the
            // Tier 1 defaults below.
            ConfigEntry<float> legacyInterval = Config.Bind("Generation", "GenerationIntervalSeconds", 20.0f, "Legacy setting: Tier 1 generation interval.");
            ConfigEntry<int> legacyStorage = Config.Bind("Generation", "MaxStorage", 50, "Legacy setting: Tier 1 max storage capacity.");

            // Config.Bind uses its default only when the key is missing from the file. So an
            // existing MaxStorage of 80 with no Tier1_Storage writes Tier1_Storage as 80, and
            // after that the legacy keys no longer affect anything.
            Tier1Interval = Config.Bind("Tiers", "Tier1_Interval", legacyInterval.Value, "Tier 1: Time in seconds required to passively extract 1 stone.");
            Tier1Storage = Config.Bind("Tiers", "Tier1_Storage", legacyStorage.Value, "Tier 1: Maximum stone storage capacity.");

            // By default intervals shrink 20, 14, 9, 5.5, 3 seconds and storage grows 50, 150,
            // 300, 600, 1000 across tiers; nothing here enforces that ordering or rejects zero or
            // negative values.
            Tier2Interval = Config.Bind("Tiers", "Tier2_Interval", 14.0f, "Tier 2: Time in seconds required to passively extract 1 stone.");
            Tier2Storage = Config.Bind("Tiers", "Tier2_Storage", 150, "Tier 2: Maximum stone storage capacity.");

            Tier3Interval = Config.Bind("Tiers", "Tier3_Interval", 9.0f, "Tier 3: Time in seconds required to passively extract 1 stone.");
            Tier3Storage = Config.Bind("Tiers", "Tier3_Storage", 300, "Tier 3: Maximum stone storage capacity.");

            Tier4Interval = Config.Bind("Tiers", "Tier4_Interval", 5.5f, "Tier 4: Time in seconds required to passively extract 1 stone.");
            Tier4Storage = Config.Bind("Tiers", "Tier4_Storage", 600, "Tier 4: Maximum stone storage capacity.");

            Tier5Interval = Config.Bind("Tiers", "Tier5_Interval", 3.0f, "Tier 5: Time in seconds required to passively extract 1 stone.");
            Tier5Storage = Config.Bind("Tiers", "Tier5_Storage", 1000, "Tier 5: Maximum stone storage capacity.");

            // Recipe amounts are plain ints with no range check, so a configured 0 or negative
            // value is passed on unchanged.
            ReqPlaceableHardRock = Config.Bind("Recipe", "ReqPlaceableHardRock", 1, "Amount of Placeable_HardRock (Mysterious Rock) required to build the generator.");
            ReqThunderstone = Config.Bind("Recipe", "ReqThunderstone", 1, "Amount of Thunderstone required to build the generator.");
            ReqCoal = Config.Bind("Recipe", "ReqCoal", 10, "Amount of Coal required to build the generator.");
            ReqStone = Config.Bind("Recipe", "ReqStone", 25, "Amount of Stone required to build the generator.");
        }

        private void OnDestroy()
        {
            // UnpatchSelf removes only patches registered under this Harmony id; ?. covers the
            // case where Awake never created the instance.
            _harmony?.UnpatchSelf();
        }
    }

    // ==========================================
    // ArcadeTrophyVault Compatibility Layer
    // ==========================================
    public static class ArcadeTrophyVaultCompat
    {
        /// <summary>
        /// Unlike ArcadeDrawers, this GUID is not declared as a BepInDependency, so it does not
        /// affect load order; detection simply looks it up at first use.
        /// </summary>
        private const string TrophyVaultGuid = "arcade.valheim.arcadetrophyvault";
        private static bool _initialized;
        private static bool _isAvailable;
        private static System.Reflection.MethodInfo _countMethod;
        private static System.Reflection.MethodInfo _withdrawMethod;

        public static bool IsAvailable
        {
            get
            {
                EnsureInitialized();
                return _isAvailable;
            }
        }

        /// <summary>
        /// Same one-shot detection as ArcadeDrawersCompat: _initialized is set first, and both
        /// methods must resolve for _isAvailable to become true.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (_initialized) return;
            _initialized = true;

            try
            {
                if (BepInEx.Bootstrap.Chainloader.PluginInfos != null && BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(TrophyVaultGuid))
                {
                    var pluginInfo = BepInEx.Bootstrap.Chainloader.PluginInfos[TrophyVaultGuid];
                    if (pluginInfo != null && pluginInfo.Instance != null)
                    {
                        System.Reflection.Assembly vaultAsm = pluginInfo.Instance.GetType().Assembly;
                        // The type is resolved by full name from the vault plugin's own assembly;
                        // a null result leaves the integration off without throwing.
                        Type craftingType = vaultAsm.GetType("ArcadeTrophyVault.TrophyVaultCrafting");
                        if (craftingType != null)
                        {
                            // Exact signatures are required: (string) for the count and (string,
                            // int) for the withdrawal.
                            _countMethod = craftingType.GetMethod("GetNearbyVaultTrophyCount", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                            _withdrawMethod = craftingType.GetMethod("WithdrawForCraft", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(string), typeof(int) }, null);

                            if (_countMethod != null && _withdrawMethod != null)
                            {
                                _isAvailable = true;
                                ArcadeStoneGeneratorPlugin.Log?.LogInfo("ArcadeTrophyVault detected! Integrated seamless trophy vault upgrade support.");
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("ArcadeTrophyVault reflection check failed: " + ex.Message);
            }
            _isAvailable = false;
        }

        /// <summary>
        /// Returns the int from GetNearbyVaultTrophyCount for trophyName, or 0 when unavailable,
        /// when the name is null or empty, on an exception, or when the result is not an int.
        /// </summary>
        public static int GetTrophyCount(string trophyName)
        {
            if (!IsAvailable || string.IsNullOrEmpty(trophyName) || _countMethod == null) return 0;
            try
            {
                object result = _countMethod.Invoke(null, new object[] { trophyName });
                if (result is int count) return count;
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to query TrophyVaultCrafting.GetNearbyVaultTrophyCount: " + ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Passes trophyName and amount to WithdrawForCraft and returns the int it reports; an
        /// amount of 0 or less returns 0 without invoking it.
        /// </summary>
        public static int WithdrawTrophy(string trophyName, int amount)
        {
            if (!IsAvailable || amount <= 0 || string.IsNullOrEmpty(trophyName) || _withdrawMethod == null) return 0;
            try
            {
                object result = _withdrawMethod.Invoke(null, new object[] { trophyName, amount });
                if (result is int withdrawn) return withdrawn;
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller gets 0 as if nothing was withdrawn.
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Failed to query TrophyVaultCrafting.WithdrawForCraft: " + ex.Message);
            }
            return 0;
        }
    }
}

/*
 * Loads the plugin in both the client and server processes, binds six configuration entries and
 * applies every Harmony patch in the assembly. The entries are public static, so the patches and
 * the generator component read their live values directly. Patching runs after binding, so no
 * patched code can see a null entry. Destroying the plugin removes the patches again.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace ArcadeStoneGenerator
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    [BepInProcess("valheim_server.exe")]
    public class ArcadeStoneGeneratorPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "arcade.valheim.arcadestonegenerator";
        public const string PluginName = "ArcadeStoneGenerator";
        public const string PluginVersion = "1.0.2";

        private Harmony _harmony;
        /// <summary>
        /// Assigned first in Awake; patch code reads it through a null check.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        /// <summary>
        /// Read on every generation tick and not cached, so a changed value applies on the next
        /// tick. Intervals under 0.5 are raised to 0.5 there.
        /// </summary>
        public static ConfigEntry<float> GenerationIntervalSeconds;
        public static ConfigEntry<int> MaxStorage;
        public static ConfigEntry<int> ReqPlaceableHardRock;
        public static ConfigEntry<int> ReqThunderstone;
        public static ConfigEntry<int> ReqCoal;
        public static ConfigEntry<int> ReqStone;

        private void Awake()
        {
            Log = base.Logger;
            InitConfig();
            _harmony = new Harmony(PluginGuid);
            try
            {
                // Errors from patching are caught and logged, so a failed patch leaves the plugin
                // loaded and Awake still finishes.
                _harmony.PatchAll(typeof(ArcadeStoneGeneratorPlugin).Assembly);
                Log.LogInfo($"{PluginName} v{PluginVersion} loaded and patches applied!");
            }
            catch (Exception e)
            {
                Log.LogError($"{PluginName} failed to patch: {e}");
            }
        }

        private void InitConfig()
        {
            GenerationIntervalSeconds = Config.Bind(
                "Generation",
                "GenerationIntervalSeconds",
                20f,
                "Time in seconds required to passively extract 1 stone from the earth.");

            MaxStorage = Config.Bind(
                "Generation",
                "MaxStorage",
                50,
                "Maximum amount of stone the structure can store before generation pauses.");

            ReqPlaceableHardRock = Config.Bind(
                "Recipe",
                "ReqPlaceableHardRock",
                1,
                "Amount of Placeable_HardRock (Mysterious Rock) required to build the generator.");

            ReqThunderstone = Config.Bind(
                "Recipe",
                "ReqThunderstone",
                1,
                "Amount of Thunderstone required to build the generator.");

            ReqCoal = Config.Bind(
                "Recipe",
                "ReqCoal",
                10,
                "Amount of Coal required to build the generator.");

            ReqStone = Config.Bind(
                "Recipe",
                "ReqStone",
                25,
                "Amount of Stone required to build the generator.");
        }

        private void OnDestroy()
        {
            // Null-conditional, so destruction still completes if Awake threw before the Harmony
            // instance was created.
            _harmony?.UnpatchSelf();
        }
    }
}

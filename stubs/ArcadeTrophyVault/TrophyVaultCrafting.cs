// Stand-in for the ArcadeTrophyVault companion plug-in: a plug-in class under its GUID and the
// two crafting calls the Stone Well reaches by reflection, over vault contents the host fills.
using System;
using System.Collections.Generic;
using BepInEx;

namespace ArcadeTrophyVault
{
    [BepInPlugin("arcade.valheim.arcadetrophyvault", "ArcadeTrophyVault", "1.0.0")]
    public class ArcadeTrophyVaultPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Each load starts with an empty vault.
            TrophyVaultCrafting.Clear();
        }
    }

    public static class TrophyVaultCrafting
    {
        private static readonly Dictionary<string, int> Contents = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Host side: what the nearby vaults hold, by item prefab name.
        public static void Put(string itemName, int amount)
        {
            Contents.TryGetValue(itemName, out int current);
            Contents[itemName] = current + amount;
        }

        public static void Clear() => Contents.Clear();

        public static int GetNearbyVaultTrophyCount(string trophyName)
        {
            return Contents.TryGetValue(trophyName, out int count) ? count : 0;
        }

        // Withdraws up to amount and reports how many it took.
        public static int WithdrawForCraft(string trophyName, int amount)
        {
            int taken = Math.Min(GetNearbyVaultTrophyCount(trophyName), Math.Max(0, amount));
            if (taken > 0) Contents[trophyName] -= taken;
            return taken;
        }
    }
}

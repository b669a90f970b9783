// Stand-in for the ArcadeDrawers companion plug-in: a plug-in class under its GUID and the two
// crafting calls the Stone Well reaches by reflection, over drawer contents the host fills.
using System;
using System.Collections.Generic;
using BepInEx;

namespace ArcadeDrawers
{
    [BepInPlugin("arcade.valheim.arcadedrawers", "ArcadeDrawers", "1.0.0")]
    public class ArcadeDrawersPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Each load starts with empty drawers.
            DrawerNetwork.Clear();
        }
    }

    public static class DrawerNetwork
    {
        private static readonly Dictionary<string, int> Contents = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // Host side: what the player has stored in drawers, by item prefab name.
        public static void Put(string itemName, int amount)
        {
            Contents.TryGetValue(itemName, out int current);
            Contents[itemName] = current + amount;
        }

        public static void Clear() => Contents.Clear();

        public static int CraftCount(string itemName)
        {
            return Contents.TryGetValue(itemName, out int count) ? count : 0;
        }

        // Takes up to amount and reports how many it took.
        public static int TakeForCraft(string itemName, int amount)
        {
            int taken = Math.Min(CraftCount(itemName), Math.Max(0, amount));
            if (taken > 0) Contents[itemName] -= taken;
            return taken;
        }
    }
}

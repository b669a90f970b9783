/*
 * Hooks the game's scene and item-database start-up to register the generator. The scene prefab is
 * set up when ZNetScene wakes. Finalizing is attempted both when ObjectDB wakes with items and
 * after it copies another database. Each postfix catches and logs its exceptions, so a failure
 * here does not propagate into the game's own method.
 */
using HarmonyLib;
using UnityEngine;
using System;

namespace ArcadeStoneGenerator
{
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(ZNetScene __instance)
        {
            if (__instance == null) return;
            try
            {
                StoneGeneratorPrefabs.Init(__instance);
            }
            catch (Exception e)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed to init Stone Generator prefab in ZNetScene: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(ObjectDB __instance)
        {
            // An ObjectDB with no items is skipped, and finalizing waits for a populated database
            // or the later copy.
            if (__instance == null || __instance.m_items.Count == 0) return;
            try
            {
                StoneGeneratorPrefabs.TryFinalize();
            }
            catch (Exception e)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed to finalize Stone Generator in ObjectDB.Awake: {e}");
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            try
            {
                StoneGeneratorPrefabs.TryFinalize();
            }
            catch (Exception e)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed in ObjectDB.CopyOtherDB: {e}");
            }
        }
    }
}

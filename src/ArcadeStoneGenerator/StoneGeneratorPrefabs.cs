using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using ArcadeStoneGenerator.Visuals;

namespace ArcadeStoneGenerator
{
    /// <summary>
    /// Makes the Stone Well prefab and registers it in the scene, then, once a filled ObjectDB
    /// exists, gives it its recipe and icon and puts it into the Hammer's build table.
    /// </summary>
    public static class StoneGeneratorPrefabs
    {
        public const string PrefabName = "ArcadeStoneGenerator_StoneWell";

        private static GameObject _prefab;
        private static ZNetScene _scene;

        public static void Init(ZNetScene scene)
        {
            if (scene == null) return;
            // Built once per scene; a new scene (after a logout) gets its own copy.
            if (_prefab != null && _scene == scene) return;

            // The prefab sits under an inactive holder so the engine never wakes it: only placed
            // copies run ZNetView and StoneGenerator.
            GameObject holder = new GameObject("ArcadeStoneGenerator_Prefabs");
            holder.SetActive(false);
            GameObject prefab = new GameObject(PrefabName);
            prefab.transform.SetParent(holder.transform, false);

            prefab.AddComponent<ZNetView>();
            Piece piece = prefab.AddComponent<Piece>();
            piece.m_name = "Stone Well";
            piece.m_description = "Draws stone from the earth over time. Shift + use to upgrade.";
            prefab.AddComponent<WearNTear>();
            prefab.AddComponent<StoneGenerator>();
            StoneGeneratorModel.Build(prefab, scene);

            scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[PrefabName.GetStableHashCode()] = prefab;
            _prefab = prefab;
            _scene = scene;
            ArcadeStoneGeneratorPlugin.Log?.LogInfo("Registered the Stone Well prefab in ZNetScene.");
        }

        public static void TryFinalize()
        {
            ObjectDB db = ObjectDB.instance;
            // Either patch may come first; the piece is finished once both exist.
            if (_prefab == null || db == null || db.m_items.Count == 0) return;

            var resources = new List<Piece.Requirement>();
            AddRequirement(resources, db, "Placeable_HardRock", ArcadeStoneGeneratorPlugin.ReqPlaceableHardRock);
            AddRequirement(resources, db, "Thunderstone", ArcadeStoneGeneratorPlugin.ReqThunderstone);
            AddRequirement(resources, db, "Coal", ArcadeStoneGeneratorPlugin.ReqCoal);
            AddRequirement(resources, db, "Stone", ArcadeStoneGeneratorPlugin.ReqStone);
            Piece piece = _prefab.GetComponent<Piece>();
            piece.m_resources = resources.ToArray();
            if (piece.m_icon == null)
                piece.m_icon = IconRenderer.Render(_prefab);

            GameObject hammer = db.GetItemPrefab("Hammer");
            ItemDrop hammerDrop = hammer != null ? hammer.GetComponent<ItemDrop>() : null;
            PieceTable table = hammerDrop != null ? hammerDrop.m_itemData.m_shared.m_buildPieces : null;
            if (table == null)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning("Hammer build table not found; the Stone Well cannot be built.");
                return;
            }
            // Both ObjectDB.Awake and CopyOtherDB land here, so the piece is added only once.
            if (!table.m_pieces.Contains(_prefab))
                table.m_pieces.Add(_prefab);
        }

        private static void AddRequirement(List<Piece.Requirement> resources, ObjectDB db, string itemName, ConfigEntry<int> amount)
        {
            // An amount of 0 leaves the item out of the recipe.
            if (amount.Value <= 0) return;
            GameObject item = db.GetItemPrefab(itemName);
            ItemDrop drop = item != null ? item.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogWarning($"Recipe item {itemName} not found in ObjectDB.");
                return;
            }
            resources.Add(new Piece.Requirement { m_resItem = drop, m_amount = amount.Value, m_recover = true });
        }

        public static GameObject ResolveStoneRockItem(ZNetScene scene)
        {
            return scene != null ? scene.GetPrefab("Stone") : null;
        }

        public static GameObject ResolvePlaceableHardRock(ZNetScene scene)
        {
            return scene != null ? scene.GetPrefab("Placeable_HardRock") : null;
        }

        public static GameObject ResolveRunestonePrefab(ZNetScene scene)
        {
            if (scene == null) return null;
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab != null && prefab.name.StartsWith("Runestone", StringComparison.Ordinal))
                    return prefab;
            }
            return null;
        }
    }
}

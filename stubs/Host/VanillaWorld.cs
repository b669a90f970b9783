// Stand-in for the game's content: the vanilla prefabs and items that the plug-in and its tier
// tables name, built as plain objects (a cube mesh per part), and the inventory screen. The
// weights and stack sizes are plausible values, not the game's data.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ValheimHost
{
    internal static class VanillaWorld
    {
        // Item prefab name, weight, stack size.
        private static readonly (string Name, float Weight, int Stack)[] Items =
        {
            ("Stone", 2f, 50), ("Coal", 0.5f, 50), ("Thunderstone", 1f, 50), ("Placeable_HardRock", 10f, 1),
            ("Wood", 2f, 50), ("FineWood", 2f, 50), ("ElderBark", 2f, 50), ("YggdrasilWood", 2f, 50),
            ("Copper", 1f, 30), ("Tin", 1f, 30), ("Bronze", 1f, 30), ("Iron", 1f, 30), ("Silver", 1f, 30),
            ("BlackMetal", 1f, 30), ("FlametalNew", 1f, 30), ("Flint", 1f, 50), ("SurtlingCore", 1f, 20),
            ("Obsidian", 1f, 50), ("Needle", 0.5f, 50), ("Eitr", 1f, 50), ("BlackMarble", 2f, 50),
            ("CharredBone", 0.5f, 50), ("Chain", 2f, 20), ("FreezeGland", 0.5f, 50), ("Crystal", 1f, 50),
            ("Tar", 1f, 50), ("Carapace", 1f, 50), ("Grausten", 2f, 50), ("MorgenSinew", 1f, 20),
            ("Guck", 1f, 50), ("WolfFang", 0.5f, 50), ("Flax", 0.5f, 50), ("Sap", 1f, 50), ("AskBladder", 1f, 50),
            ("TrophyEikthyr", 2f, 20), ("TrophyTheElder", 2f, 20), ("TrophyBonemass", 2f, 20),
            ("TrophyDragonQueen", 2f, 20), ("TrophyGoblinKing", 2f, 20), ("TrophySeekerQueen", 2f, 20),
            ("TrophyFader", 2f, 20), ("PickaxeAntler", 2f, 1), ("PickaxeIron", 2f, 1), ("Hammer", 2f, 1)
        };

        private static readonly (string Name, Vector3 Size)[] Pieces =
        {
            ("stone_floor_2x2", new Vector3(2f, 0.2f, 2f)), ("stone_wall_1x1", new Vector3(1f, 1f, 0.25f)),
            ("stone_pillar", new Vector3(0.5f, 2f, 0.5f)), ("stone_arch", new Vector3(2f, 1f, 0.5f)),
            ("stone_pile", new Vector3(1f, 0.6f, 1f)), ("Runestone_Meadows", new Vector3(0.8f, 2f, 0.3f))
        };

        private static readonly string[] Effects = { "vfx_Place_stone_wall_2x1", "vfx_stone_destroyed" };

        internal static void Build(GameObject holder, List<GameObject> scenePrefabs, List<GameObject> items)
        {
            var mesh = new Mesh { name = "Cube", bounds = new Bounds(Vector3.zero, Vector3.one) };
            var material = new Material(Shader.Find("Custom/Piece")) { name = "stone" };
            var iconTexture = new Texture2D(64, 64) { name = "icons" };

            // The hammer's table lists only the six pieces below, where the game's hammer offers
            // far more.
            PieceTable hammerTable = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
            hammerTable.transform.SetParent(holder.transform, false);

            foreach (var (name, size) in Pieces)
            {
                GameObject piece = Child(holder, name);
                piece.layer = LayerMask.NameToLayer("piece");
                piece.AddComponent<ZNetView>();
                piece.AddComponent<Piece>().m_name = name;
                WearNTear wnt = piece.AddComponent<WearNTear>();
                // All three wear states and the snow layer share the one cube mesh and material,
                // so they look the same, unlike the game's distinct models.
                wnt.m_new = Model(piece, "new", mesh, material, size);
                wnt.m_worn = Model(piece, "worn", mesh, material, size);
                wnt.m_broken = Model(piece, "broken", mesh, material, size);
                wnt.m_snow = Model(piece, "snow", mesh, material, size).GetComponent<MeshRenderer>();
                wnt.m_worn.SetActive(false);
                wnt.m_broken.SetActive(false);
                piece.AddComponent<BoxCollider>().size = size;
                scenePrefabs.Add(piece);
                hammerTable.m_pieces.Add(piece);
            }

            foreach (string name in Effects)
            {
                GameObject effect = Child(holder, name);
                effect.AddComponent<TimedDestruction>().m_timeout = 2f;
                scenePrefabs.Add(effect);
            }

            foreach (var (name, weight, stack) in Items)
            {
                GameObject item = Child(holder, name);
                ItemDrop drop = item.AddComponent<ItemDrop>();
                drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
                drop.m_itemData.m_shared.m_weight = weight;
                drop.m_itemData.m_shared.m_maxStackSize = stack;
                // Every icon is cut from the same shared texture, so all item icons look alike,
                // unlike the game's.
                Sprite icon = Sprite.Create(iconTexture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
                icon.name = name;
                drop.m_itemData.m_shared.m_icons = new[] { icon };
                if (name == "Hammer") drop.m_itemData.m_shared.m_buildPieces = hammerTable;
                Model(item, "model", mesh, material, new Vector3(0.3f, 0.3f, 0.3f));
                item.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
                items.Add(item);
                scenePrefabs.Add(item);
            }

            // The game's loaded UI assets that the panel looks up by name.
            Sprite panel = Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
            panel.name = "woodpanel_playerinventory";
            new TMP_FontAsset { name = "Norsebold" };
        }

        // The inventory screen: the player's grid on the left, the container beside it.
        internal static InventoryGui BuildGui()
        {
            GameObject gui = new GameObject("GUI", typeof(RectTransform));
            GameObject screen = new GameObject("Inventory_screen", typeof(RectTransform));
            screen.transform.SetParent(gui.transform, false);
            InventoryGui inventory = screen.AddComponent<InventoryGui>();
            inventory.m_player = Panel(screen, "Player", new Vector2(30f, -30f), new Vector2(590f, 330f));
            inventory.m_container = Panel(screen, "Container", new Vector2(650f, -30f), new Vector2(590f, 330f));
            var font = new TMP_FontAsset { name = "AveriaSerifLibre-Bold" };
            inventory.m_containerName = new GameObject("ContainerName", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            inventory.m_containerName.transform.SetParent(inventory.m_container, false);
            inventory.m_containerName.font = font;

            StoreGui store = new GameObject("Store_screen").AddComponent<StoreGui>();
            store.m_rootPanel = new GameObject("Store");
            store.m_rootPanel.transform.SetParent(store.transform, false);
            store.m_rootPanel.SetActive(false);
            new GameObject("_GameMain").AddComponent<GameCamera>();
            return inventory;
        }

        private static RectTransform Panel(GameObject parent, string name, Vector2 position, Vector2 size)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent.transform, false);
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static GameObject Model(GameObject parent, string name, Mesh mesh, Material material, Vector3 size)
        {
            GameObject model = Child(parent, name);
            model.transform.localScale = size;
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>().sharedMaterial = material;
            return model;
        }
    }
}

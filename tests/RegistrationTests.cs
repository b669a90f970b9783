/*
 * Checks how the well is registered as a build piece. It joins the hammer's piece table once, with
 * the configured recipe and a 128 × 128 icon, whatever order the object database and net scene
 * wake in. Its model is built from copies of stock stone pieces stripped of scripts, colliders and
 * wear states. The model adds two lights, box colliders on the root and a bobbing lodestone. When
 * pieces are missing, it falls back to rocks and a lying pillar.
 */
using System.IO;
using System.Linq;
using ArcadeStoneGenerator.Visuals;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class RegistrationTests
    {
        /// <summary>
        /// The hammer's piece table, reached through the Hammer item's shared data.
        /// </summary>
        private static PieceTable Hammer(Session s) => s.Host.Db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

        [Fact]
        public void The_well_joins_the_hammer_once_with_its_recipe_and_icon_and_is_built_for_that_price()
        {
            // The world's start runs both ObjectDB.Awake and CopyOtherDB.
            using var s = new Session();

            // Single shows the well was added once, even though both database calls run.
            Assert.Single(Hammer(s).m_pieces, p => p == s.Prefab);
            Piece piece = s.Prefab.GetComponent<Piece>();
            // The recipe in order, with the default amounts from the config.
            Assert.Equal(new[] { ("Placeable_HardRock", 1), ("Thunderstone", 1), ("Coal", 10), ("Stone", 25) },
                piece.m_resources.Select(r => (r.m_resItem.name, r.m_amount)));
            // The icon is rendered into a 128 × 128 texture, and the sprite covers all of it.
            Assert.Equal(128, piece.m_icon.texture.width);
            Assert.Equal(new Rect(0, 0, 128, 128).size, piece.m_icon.rect.size);

            s.Host.Give("Coal", 5);
            StoneGenerator well = s.BuildWell();
            // The 5 coal given beforehand are still held after building, and no stone,
            // thunderstone or hard rock ends up in the pack.
            Assert.Equal(5, s.Count("Coal"));
            Assert.Equal(0, s.Count("Stone") + s.Count("Thunderstone") + s.Count("Placeable_HardRock"));
            // A new well starts empty, with the level-1 cap of 100.
            Assert.Contains("Stone: [0 / 100]", well.GetHoverText());
        }

        [Fact]
        public void A_zero_amount_leaves_the_item_out_and_the_order_of_waking_does_not_matter()
        {
            string dir = Session.NewConfigDir();
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, ArcadeStoneGeneratorPlugin.PluginGuid + ".cfg"), "[Recipe]\nReqThunderstone = 0\n");
            // ObjectDB wakes before the net scene: finalizing waits for the prefab and the copy of
            // the menu's database finishes it.
            using var s = new Session(dir, beforeStart: host => host.Db.gameObject.SetActive(true));

            // The thunderstone entry is left out of the recipe rather than kept with amount 0.
            Assert.Equal(new[] { "Placeable_HardRock", "Coal", "Stone" }, s.Prefab.GetComponent<Piece>().m_resources.Select(r => r.m_resItem.name));
            Assert.Single(Hammer(s).m_pieces, p => p == s.Prefab);
        }

        [Fact]
        public void Without_a_graphics_device_there_is_no_icon_but_the_piece_is_registered()
        {
            // A Null graphics device before start means the icon render is skipped, but
            // registration still goes ahead.
            using var s = new Session(beforeStart: host => SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null);

            Assert.Null(s.Prefab.GetComponent<Piece>().m_icon);
            Assert.Contains(s.Prefab, Hammer(s).m_pieces);
        }

        [Fact]
        public void The_model_is_made_of_stripped_vanilla_copies_with_lights_colliders_and_a_bobbing_lodestone()
        {
            using var s = new Session();
            GameObject prefab = s.Prefab;
            Transform container = prefab.transform.Find("ArcadeStoneGen_VisualContainer");
            var parts = Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i).name).ToList();
            // The container holds one floor, eight walls, one pile, two pillars and one arch
            // copied from stock pieces.
            Assert.Equal(1, parts.Count(n => n == "stone_floor_2x2_VisualClone"));
            Assert.Equal(8, parts.Count(n => n == "stone_wall_1x1_VisualClone"));
            Assert.Equal(1, parts.Count(n => n == "stone_pile_VisualClone"));
            Assert.Equal(2, parts.Count(n => n == "stone_pillar_VisualClone"));
            Assert.Equal(1, parts.Count(n => n == "stone_arch_VisualClone"));
            Assert.NotNull(container.Find("Stone_VisualClone").GetComponent<LodestoneBobber>());
            // Only the lodestone's bobber is left as a script; every other script on the copies is
            // stripped.
            Assert.All(container.GetComponentsInChildren<MonoBehaviour>(true), mb => Assert.IsType<LodestoneBobber>(mb));
            Assert.Empty(container.GetComponentsInChildren<Collider>(true));
            // The snow, worn and broken children of the copies are removed.
            Assert.DoesNotContain(container.GetComponentsInChildren<Transform>(true), t => t.name == "snow" || t.name == "worn" || t.name == "broken");
            // Collision comes from four box colliders on the root, and light comes from the two
            // named lights.
            Assert.Equal(4, prefab.GetComponents<BoxCollider>().Length);
            Assert.Equal(new[] { "ArcadeStoneGen_CyanLight", "ArcadeStoneGen_AmberLight" }, prefab.GetComponentsInChildren<Light>(true).Select(l => l.name));
            // The wear system shows the whole container as the piece's new state.
            Assert.Same(container.gameObject, prefab.GetComponent<WearNTear>().m_new);

            Transform lodestone = s.BuildWell().GetComponentInChildren<LodestoneBobber>().transform;
            Quaternion rotation = lodestone.rotation;
            float height = lodestone.localPosition.y;
            // After half a second the bobber has turned and moved the lodestone of a placed well,
            // keeping it within 0.036 of height 1.05.
            s.Host.Wait(0.5f);
            Assert.NotEqual(rotation, lodestone.rotation);
            Assert.NotEqual(height, lodestone.localPosition.y);
            Assert.InRange(lodestone.localPosition.y, 1.05f - 0.036f, 1.05f + 0.036f);
        }

        [Fact]
        public void Without_a_pile_or_an_arch_the_model_falls_back_to_rocks_and_a_lying_pillar()
        {
            // Removing the pile and arch prefabs before start forces the fallbacks.
            using var s = new Session(beforeStart: host => host.Scene.m_prefabs.RemoveAll(p => p.name == "stone_pile" || p.name == "stone_arch"));
            Transform container = s.Prefab.transform.Find("ArcadeStoneGen_VisualContainer");
            var parts = Enumerable.Range(0, container.childCount).Select(i => container.GetChild(i)).ToList();

            // Three rocks of the core and the lodestone.
            Assert.Equal(4, parts.Count(t => t.name == "Stone_VisualClone"));
            Assert.Equal(3, parts.Count(t => t.name == "stone_pillar_VisualClone"));
            // The third pillar replaces the arch and lies on its side at 90° about z. The 3 is the
            // decimal precision of the comparison.
            Assert.Equal(90f, parts.Last(t => t.name == "stone_pillar_VisualClone").localRotation.eulerAngles.z, 3);
        }
    }
}

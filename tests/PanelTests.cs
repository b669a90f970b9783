/*
 * Opens the well's upgrade panel with shift and use, and checks its layout, texts and lifetime.
 * The panel sits at the inventory container's position. For the selected branch it lists each
 * required item with where it was counted, the held and needed amounts and a status, and it
 * refreshes while open. The upgrade button fires only when everything is held. Tabs switch
 * branches, and a maxed branch shows max texts. While open, the panel holds the keys, the store
 * flag and a free cursor. It closes when the inventory hides, the player walks away or the well is
 * destroyed.
 */
using ArcadeDrawers;
using ArcadeStoneGenerator.UI;
using ArcadeTrophyVault;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class PanelTests
    {
        [Fact]
        public void Shift_use_opens_the_panel_beside_the_inventory_with_rows_sources_and_button_state()
        {
            using var s = new Session();
            s.BuildWell();
            // The required items are counted from three places: the pack, the trophy vault and the
            // drawer network.
            s.Host.Give("Copper", 20);
            TrophyVaultCrafting.Put("TrophyEikthyr", 1);
            DrawerNetwork.Put("Flint", 15);

            s.Host.Use(shift: true);

            Assert.True(StoneGeneratorUI.IsOpen);
            Assert.True(InventoryGui.IsVisible());
            Assert.Equal(s.Host.Gui.m_container.anchoredPosition, ((RectTransform)s.Panel.transform).anchoredPosition);
            var texts = GameHost.Texts(s.Panel);
            foreach (string expected in new[] { "SPEED Lv.1", "CAPACITY Lv.1", "YIELD Lv.1", "SPEED • RUSTIC CYCLE", "Earthen meadow spring seepage",
                "Current: 1 / 20s   ➔   Next: 1 / 14s", "REQUIRED OFFERINGS (LEVEL 2)", "INSUFFICIENT OFFERINGS" })
                Assert.Contains(expected, texts);
            // Each row reads name, amount with where it was found, held against needed, and a
            // status. Missing stone shows NEED with the shortfall.
            Assert.Equal(new[] { "Eikthyr Trophy", "1 IN TROPHY VAULT", "1 / 1", "READY" }, s.Row("TrophyEikthyr"));
            Assert.Equal(new[] { "Copper", "20 IN INVENTORY", "20 / 20", "READY" }, s.Row("Copper"));
            Assert.Equal(new[] { "Flint", "15 IN DRAWERS", "15 / 15", "READY" }, s.Row("Flint"));
            Assert.Equal(new[] { "Stone", "0 IN INVENTORY", "0 / 150", "NEED 150" }, s.Row("Stone"));
            // Missing stone leaves the button not interactable, so the click does not fire.
            Assert.False(s.Host.Click("UpgradeBtn"));

            // The rows follow the pack while the panel is open.
            s.Host.Give("Stone", 150);
            // Half a second gives the open panel time to refresh.
            s.Host.Wait(0.5f);
            Assert.Equal(new[] { "Stone", "150 IN INVENTORY", "150 / 150", "READY" }, s.Row("Stone"));
            // With everything held, the button text names the next level.
            Assert.Contains("UPGRADE SPEED (LVL 2)", GameHost.Texts(s.Panel));
        }

        [Fact]
        public void Tabs_switch_branches_and_a_maxed_branch_shows_the_max_message()
        {
            using var s = new Session();
            // Speed level 7 is past the last upgrade, so the speed branch shows its max texts.
            Session.Zdo(s.BuildWell()).Set("ArcadeStoneGen_SpeedLv", 7);
            s.Host.Use(shift: true);

            var texts = GameHost.Texts(s.Panel);
            foreach (string expected in new[] { "SPEED ★ MAX", "SPEED • VOLCANIC APEX SURGE", "★ MAX LEVEL (APEX) ★ Peak Output: 1 / 1s", "MAX LEVEL REACHED" })
                Assert.Contains(expected, texts);
            Assert.Contains(texts, t => t.StartsWith("★ ULTIMATE LEVEL ATTAINED ★"));

            // The tab is a button, so the click returns true when it fires.
            Assert.True(s.Host.Click("Tab_YIELD"));
            texts = GameHost.Texts(s.Panel);
            Assert.Contains("YIELD • SOLO CRACKING", texts);
            Assert.Contains("REQUIRED OFFERINGS (LEVEL 2)", texts);
            Assert.DoesNotContain(texts, t => t.StartsWith("★ ULTIMATE"));
            // Yield level 1 asks for 20 tin.
            Assert.Equal(new[] { "Tin", "0 IN INVENTORY", "0 / 20", "NEED 20" }, s.Row("Tin"));
        }

        [Fact]
        public void The_panel_closes_when_the_inventory_hides_the_player_walks_off_or_the_well_goes()
        {
            using var s = new Session();
            s.BuildWell();

            s.Host.Use(shift: true);
            s.Host.CloseInventory();
            Assert.False(StoneGeneratorUI.IsOpen);

            s.Host.Use(shift: true);
            // Walking 5 away takes the player out of reach, which closes the panel.
            s.Host.Walk(5f);
            Assert.False(StoneGeneratorUI.IsOpen);

            // The inventory stays open after the panel closes, and keeps the keys until hidden.
            s.Host.Walk(-5f);
            s.Host.CloseInventory();
            s.Host.Use(shift: true);
            Assert.True(StoneGeneratorUI.IsOpen);
            s.Host.Demolish();
            // The panel closes only one frame after the well is destroyed, and the panel object is
            // gone as well.
            s.Host.Frame();
            Assert.False(StoneGeneratorUI.IsOpen);
            Assert.Null(s.Panel);
        }

        [Fact]
        public void While_the_panel_is_open_it_keeps_the_keys_the_store_flag_and_a_free_cursor()
        {
            using var s = new Session();
            s.BuildWell();
            s.Host.Use(shift: true);

            // The patch on TakeInput keeps the player from acting while the panel is open.
            Assert.False(s.Player.TakeInput());
            Assert.True(StoreGui.IsVisible());
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.True(ZCursor.Visible);

            // Hiding the inventory goes through the patched Hide, which also closes the panel and
            // hands the keys back.
            InventoryGui.instance.Hide();
            Assert.False(StoneGeneratorUI.IsOpen);
            Assert.False(StoreGui.IsVisible());
            Assert.True(s.Player.TakeInput());
        }
    }
}

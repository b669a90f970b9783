/*
 * Drives the stone generator's upgrade flow end to end through a simulated host session. Each test
 * builds a well and stocks offerings in the player's pack, and where the companion plugins are
 * present, also in the trophy vault and drawer network. It then opens the panel with a shift-use
 * and clicks the upgrade button. The assertions pin down the level reached, which sources paid and
 * in what order, the message shown and the visuals rescaled for the new level.
 */
using System.Linq;
using ArcadeDrawers;
using ArcadeStoneGenerator.Visuals;
using ArcadeTrophyVault;
using UnityEngine;
using ValheimHost;
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class UpgradeTests
    {
        // Everything Speed level 2 asks for but the stone.
        private static void GiveSpeedTwoOfferings(Session s)
        {
            s.Host.Give("TrophyEikthyr", 1);
            s.Host.Give("Copper", 20);
            s.Host.Give("Flint", 15);
        }

        [Fact]
        public void Upgrading_takes_the_pack_then_the_vault_then_the_drawers_and_scales_the_visuals()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            GiveSpeedTwoOfferings(s);
            // Level 2 costs 150 Stone. The pack pays its 100, the vault all 30, and the drawers
            // the last 20, leaving 30 in the drawers.
            s.Host.Give("Stone", 100);
            TrophyVaultCrafting.Put("Stone", 30);
            DrawerNetwork.Put("Stone", 50);
            // Shift-use opens the panel that the button click below acts on.
            s.Host.Use(shift: true);

            Assert.True(s.Host.Click("UpgradeBtn"));

            Assert.Equal(2, well.GetSpeedLevel());
            Assert.Empty(s.Player.GetInventory().GetAllItems());
            Assert.Equal(0, TrophyVaultCrafting.GetNearbyVaultTrophyCount("Stone"));
            Assert.Equal(30, DrawerNetwork.CraftCount("Stone"));
            Assert.Equal("Speed upgraded to Level 2!", s.LastMessage);
            // These are the level 2 values for the bobber speed and the cyan light, compared to
            // three decimal places.
            Assert.Equal(16.2f, well.GetComponentInChildren<LodestoneBobber>().Speed, 3);
            Light cyan = well.GetComponentsInChildren<Light>().First(l => l.name.Contains("Cyan"));
            Assert.Equal(0.73f, cyan.intensity, 3);
            Assert.Equal(3.75f, cyan.range, 3);
            // After the upgrade the panel lists the offerings for the next level.
            Assert.Contains("REQUIRED OFFERINGS (LEVEL 3)", GameHost.Texts(s.Panel));
        }

        [Fact]
        public void When_an_offering_is_short_at_the_click_nothing_is_taken()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            GiveSpeedTwoOfferings(s);
            s.Host.Give("Stone", 150);
            s.Host.Use(shift: true);

            // The copper goes before the panel's next refresh, so the button is still enabled.
            s.Player.GetInventory().RemoveItem("$item_copper", 1);
            // The click goes through, but the generator rechecks the offerings at that moment and
            // aborts, so nothing is taken.
            Assert.True(s.Host.Click("UpgradeBtn"));

            Assert.Equal("Missing required offerings!", s.LastMessage);
            Assert.Equal(1, well.GetSpeedLevel());
            // The counts match what was given, with copper one short.
            Assert.Equal(new[] { 1, 19, 15, 150 }, new[] { "TrophyEikthyr", "Copper", "Flint", "Stone" }.Select(s.Count));
        }

        [Fact]
        public void Another_player_upgrades_through_the_owner_and_only_players_near_hear_of_it()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            // Alice walks 10 units away before Bob joins, so she is out of range when the upgrade
            // is announced. From here on s.Player is Bob.
            s.Host.Walk(10f);
            Player alice = s.Player;
            s.Host.Join("Bob");
            GiveSpeedTwoOfferings(s);
            s.Host.Give("Stone", 150);
            s.Host.Use(shift: true);

            Assert.True(s.Host.Click("UpgradeBtn"));

            Assert.Equal(2, well.GetSpeedLevel());
            Assert.Empty(s.Player.GetInventory().GetAllItems());
            Assert.Equal("Speed upgraded to Level 2!", s.LastMessage);
            Assert.DoesNotContain("Speed upgraded to Level 2!", alice.m_messages);
            // Bob's view of the well shows the new bobber speed as well.
            Assert.Equal(16.2f, s.Host.Aim().GetComponentInChildren<LodestoneBobber>().Speed, 3);
        }

        [Fact]
        public void Only_the_next_level_up_to_seven_is_applied()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            // Capacity is forced to 7 by writing straight to the well's stored data.
            Session.Zdo(well).Set("ArcadeStoneGen_CapLv", 7);

            // A request for 8 goes past the cap, and 3 skips yield level 2, so neither request
            // changes anything.
            well.RequestUpgradeBranch(UpgradeBranch.Capacity, 8);
            well.RequestUpgradeBranch(UpgradeBranch.Yield, 3);
            Assert.Equal((7, 1), (well.GetCapacityLevel(), well.GetYieldLevel()));

            well.RequestUpgradeBranch(UpgradeBranch.Yield, 2);
            Assert.Equal(2, well.GetYieldLevel());
            // The total of 10 is 7 capacity plus 2 yield plus speed still at 1.
            Assert.Equal(10, well.GetTotalLevel());
        }

        [Fact]
        public void Without_the_companion_plugins_the_pack_alone_counts_and_pays()
        {
            using var s = new Session(companions: false);
            StoneGenerator well = s.BuildWell();
            // The drawers hold 500 Stone, enough to cover the cost, yet the panel reads only the
            // pack.
            DrawerNetwork.Clear();
            DrawerNetwork.Put("Stone", 500);
            GiveSpeedTwoOfferings(s);
            s.Host.Use(shift: true);

            Assert.Equal(new[] { "Stone", "0 IN INVENTORY", "0 / 150", "NEED 150" }, s.Row("Stone"));
            s.Host.Give("Stone", 150);
            // The half-second wait lets the panel refresh and see the new Stone before the click.
            s.Host.Wait(0.5f);
            Assert.True(s.Host.Click("UpgradeBtn"));
            Assert.Equal(2, well.GetSpeedLevel());
            // The drawers are never drawn on.
            Assert.Equal(500, DrawerNetwork.CraftCount("Stone"));
        }
    }
}

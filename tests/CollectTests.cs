/*
 * Tests collecting stone from the well through a Session. The owner's use is limited by carry
 * weight and by free slots and stack room, and another player's use goes through the owner.
 * Tearing the well down drops its stone, while unloading the area leaves the stone in the well.
 * Each test sets the well's count and capacity level directly on its ZDO. It then checks the
 * message shown to the player, the stone in the pack and what the well has left.
 */
using System.Linq;
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class CollectTests
    {
        [Fact]
        public void The_owner_collects_within_weight_and_is_told_what_was_taken()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();

            // A new well holds nothing, so the first use only reports that.
            s.Host.Use();
            Assert.Equal("The well is empty.", s.LastMessage);

            // 300 carry weight at 2 per stone.
            Session.Zdo(well).Set("ArcadeStoneGen_CapLv", 2);
            // 150 of these 200 fit under the weight limit, so 50 stay in the well.
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 200);
            s.Host.Use();
            Assert.Equal("Took 150 stone (50 remaining in well)", s.LastMessage);
            Assert.Equal(150, s.Count("Stone"));

            // With the pack at its weight limit nothing more fits, and the well keeps its 50.
            s.Host.Use();
            Assert.Equal("Inventory full or overweight!", s.LastMessage);
            Assert.Equal(50, well.GetCurrentCount());

            // Removing 100 stone frees 200 weight, so the last 50 fit and the pack ends at 150 -
            // 100 + 50 = 100. The removal matches on the shared name, not the prefab name.
            s.Player.GetInventory().RemoveItem("$item_stone", 100);
            s.Host.Use();
            Assert.Equal("Collected all 50 stone!", s.LastMessage);
            Assert.Equal(0, well.GetCurrentCount());
            Assert.Equal(100, s.Count("Stone"));
        }

        [Fact]
        public void Free_slots_and_stack_space_bound_what_is_taken()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            // The pickaxes use up slots, so only the room on the stack of 30 stone and one free
            // slot are left.
            s.Host.Give("PickaxeIron", 30);
            s.Host.Give("Stone", 30);
            Session.Zdo(well).Set("ArcadeStoneGen_CapLv", 2);
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 200);

            // 20 fit on the stack of 30, 50 into the last free slot.
            s.Host.Use();
            Assert.Equal("Took 70 stone (130 remaining in well)", s.LastMessage);
            // The pack holds 30 + 70 = 100, and 200 - 70 = 130 stay in the well.
            Assert.Equal(100, s.Count("Stone"));
        }

        [Fact]
        public void Another_player_collects_through_the_owner_and_what_does_not_fit_goes_back()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 40);
            // From here the uses come from a second player, so they go through the well's owner.
            s.Host.Join("Bob");

            s.Host.Use();
            Assert.Equal("Collected all 40 stone!", s.LastMessage);
            Assert.Equal(40, s.Count("Stone"));
            Assert.Equal(0, well.GetCurrentCount());

            // The 31 pickaxes leave room only on the stack of 40 stone, which takes 10 more to
            // reach 50. The other 90 of the 100 stay in the well.
            s.Host.Give("PickaxeIron", 31);
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 100);
            s.Host.Use();
            Assert.Equal("Took 10 stone (inventory full)", s.LastMessage);
            Assert.Equal(50, s.Count("Stone"));
            Assert.Equal(90, well.GetCurrentCount());

            // Switching back to the first player shows that the stone went only to the collector.
            s.Host.As("Alice");
            Assert.Equal(0, s.Count("Stone"));
        }

        [Fact]
        public void Demolishing_drops_the_stone_in_stacks_of_at_most_50_but_unloading_drops_nothing()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            Session.Zdo(well).Set("ArcadeStoneGen_CapLv", 2);
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 120);

            // Unloading the area drops nothing.
            s.Host.Leave();
            Assert.Empty(s.Host.DroppedItems());
            s.Host.Return();

            // Demolishing drops the 120 stone as 50 + 50 + 20, each stack of the Stone prefab, and
            // leaves nothing to aim at.
            var drops = s.Host.Demolish();
            Assert.Equal(new[] { 50, 50, 20 }, drops.Select(d => d.m_itemData.m_stack));
            Assert.All(drops, d => Assert.Equal("Stone", d.m_itemData.m_dropPrefab.name));
            Assert.Null(s.Host.Aim());
        }
    }
}

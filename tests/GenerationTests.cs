/*
 * Checks how the well turns elapsed time into stone. Each whole interval adds the yield level's
 * amount, and leftover time carries over. Storage caps the count without banking time while the
 * well is full, and time spent unloaded still counts. The last test pins the exact hover text for
 * given levels and count.
 */
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class GenerationTests
    {
        private const string LastTimeKey = "ArcadeStoneGen_LastTime";

        [Fact]
        public void Whole_intervals_are_credited_times_the_yield_and_the_remainder_is_kept()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            // Yield level 2 gives 2 stone per interval.
            Session.Zdo(well).Set("ArcadeStoneGen_YieldLv", 2);
            long start = Session.Zdo(well).GetLong(LastTimeKey);

            // 50 s hold two 20 s intervals, so 2 × 2 = 4 stone. The stored time moves on by the 40
            // s used, not by 50.
            s.Host.Wait(50f);
            Assert.Equal(4, well.GetCurrentCount());
            Assert.Equal(start + 40, Session.Zdo(well).GetLong(LastTimeKey));

            // The 10 s left over count towards the next stone.
            s.Host.Wait(12f);
            // 10 + 12 = 22 s make one more interval, so the count is 4 + 2 = 6.
            Assert.Equal(6, well.GetCurrentCount());
        }

        [Fact]
        public void Storage_caps_the_count_and_a_full_well_builds_no_backlog()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 99);

            // One interval brings the count to 100, the level-1 cap, and later intervals add
            // nothing.
            s.Host.Wait(60f);
            Assert.Equal(100, well.GetCurrentCount());

            // The 200 s spent full earn nothing. After emptying, 15 s is less than one interval,
            // so the count stays at 0.
            s.Host.Wait(200f);
            s.Host.Use();
            Assert.Equal(0, well.GetCurrentCount());
            s.Host.Wait(15f);
            Assert.Equal(0, well.GetCurrentCount());
        }

        [Fact]
        public void Time_while_the_area_is_unloaded_still_counts()
        {
            using var s = new Session();
            s.BuildWell();
            s.Host.Leave();
            s.Host.Wait(100f);
            // 100 s unloaded plus 2 s loaded make 102 s, which is five whole 20 s intervals.
            s.Host.Return();
            s.Host.Wait(2f);

            Assert.Contains("Stone: [5 / 100]", s.Host.HoverText());
        }

        [Fact]
        public void Hover_text_shows_the_levels_and_the_count_with_the_use_key()
        {
            using var s = new Session();
            StoneGenerator well = s.BuildWell();
            Session.Zdo(well).Set("ArcadeStoneGen_CapLv", 3);
            Session.Zdo(well).Set("ArcadeStoneGen_Count", 42);

            // Capacity level 3 holds 600. The count shows as set, beside the use and shift-use
            // keys.
            Assert.Equal("Stone Well [Speed: Lv1 | Cap: Lv3 | Yield: Lv1]\nStone: [42 / 600]\n" +
                "[<color=yellow><b>E</b></color>] Collect stone   [<color=yellow><b>LeftShift + E</b></color>] Upgrade", s.Host.HoverText());
        }
    }
}

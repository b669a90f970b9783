using System.Collections.Generic;

namespace ArcadeStoneGenerator
{
    /// <summary>
    /// One level of an upgrade branch: the showcase texts, the value it gives and what it costs.
    /// </summary>
    public class BranchTierInfo
    {
        public UpgradeBranch Branch { get; }
        public int Level { get; }
        public string Title { get; }
        public string Subtitle { get; }
        public string ValueDisplay { get; }
        public List<TierRequirement> Requirements { get; }

        public BranchTierInfo(UpgradeBranch branch, int level, string title, string subtitle, string valueDisplay, List<TierRequirement> requirements)
        {
            Branch = branch;
            Level = level;
            Title = title;
            Subtitle = subtitle;
            ValueDisplay = valueDisplay;
            Requirements = requirements;
        }
    }
}

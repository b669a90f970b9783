namespace ArcadeStoneGenerator
{
    /// <summary>
    /// One item an upgrade tier asks for: the prefab name it is counted by, the name shown in the
    /// panel and how many are needed.
    /// </summary>
    public class TierRequirement
    {
        public string ItemPrefabName { get; }
        public string DisplayName { get; }
        public int Amount { get; }

        public TierRequirement(string itemPrefabName, string displayName, int amount)
        {
            ItemPrefabName = itemPrefabName;
            DisplayName = displayName;
            Amount = amount;
        }
    }
}

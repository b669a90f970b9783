namespace ArcadeStoneGenerator
{
    // The int value is sent in RPCs, so the order must not change.
    public enum UpgradeBranch
    {
        Speed,
        Capacity,
        Yield
    }
}

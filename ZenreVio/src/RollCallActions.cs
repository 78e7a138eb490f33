namespace ZenreVio
{
    /// <summary>
    /// What saving a roll call profile does to the active roll calls built from it.
    /// </summary>
    public enum RollCallActions
    {
        None,
        Complete,
        ReconfigureActiveRollCalls,
        StartFresh,
        Clear
    }
}

namespace DAEIOBoard
{
    /// <summary>What one run of the sync engine does.</summary>
    public enum SyncEngineRunMode
    {
        /// <summary>Sends local changes, then receives what changed on the server since the last sync.</summary>
        Default,

        /// <summary>Sends local changes, then receives every row again.</summary>
        Full,

        /// <summary>Sends local changes, empties the synced local tables and loads them again.</summary>
        FullLoadRequired,

        /// <summary>Only sends local changes.</summary>
        LocalToServerOnly,

        /// <summary>The sync after a mark or on the timer: same as Default.</summary>
        ScheduledAutoSync,

        /// <summary>The sync at startup, after working offline: same as Default.</summary>
        SyncWithOfflineUpdates
    }
}

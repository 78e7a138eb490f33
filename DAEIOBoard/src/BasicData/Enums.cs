namespace DAEIOBoard.BasicData
{
    /// <summary>
    /// The kind of entity a roll call filter or a roll call profile filter restricts on. The value
    /// is stored as an int in the RollCallFilterType column.
    /// </summary>
    public enum RollCallFilterTypes
    {
        /// <summary>A group (GroupSys)</summary>
        Group = 1,
        /// <summary>A user type (UserTypeSys)</summary>
        UserType = 2,
        /// <summary>A status (StatusSys)</summary>
        Status = 3,
        /// <summary>A status type (StatusTypeSys)</summary>
        StatusType = 4,
        /// <summary>A status location: the location a user's status places them at (LocationSys)</summary>
        StatusLocation = 5,
        /// <summary>An organization location: the user's own location (OrganizationLocationSys)</summary>
        UserLocation = 6
    }
}

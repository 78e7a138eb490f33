using System;
using GlobalLibrary;

namespace DAEIOBoard.BasicData
{
    /// <summary>A roll call (mustering event).</summary>
    public class BDRollCallHeaders
    {
        public Guid RollCallHeaderSys { get; set; }

        public int OrganizationSys { get; set; }

        public int RollCallNumber { get; set; }

        /// <summary>False when the roll call is deleted.</summary>
        public bool CurrentValue { get; set; }

        /// <summary>Whether guests were shown when the roll call was made.</summary>
        public bool ShowGuests { get; set; }

        public UserNameSortOrderModes SortOrderMode { get; set; }

        public bool Completed { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public DateTime DateCreated { get; set; }

        public int CreatedByUserSys { get; set; }

        public DateTime DateUpdated { get; set; }

        public int UpdatedByUserSys { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }

        public bool FilterSettingsChanged { get; set; }

        /// <summary>The machine the roll call was made on.</summary>
        public string DeviceName { get; set; }

        /// <summary>The profile the roll call was built from; null for custom values.</summary>
        public Guid? RollCallViewSys { get; set; }

        /// <summary>The group people are moved to when marked present.</summary>
        public int? ChangeToGroupSys { get; set; }
    }
}

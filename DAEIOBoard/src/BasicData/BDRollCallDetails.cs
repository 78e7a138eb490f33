using System;

namespace DAEIOBoard.BasicData
{
    /// <summary>One person in one roll call.</summary>
    public class BDRollCallDetails
    {
        public Guid RollCallDetailSys { get; set; }

        public Guid RollCallHeaderSys { get; set; }

        public int ContactSys { get; set; }

        /// <summary>False when the person no longer belongs to the roll call.</summary>
        public bool CurrentValue { get; set; }

        /// <summary>1-based position in the roll call.</summary>
        public int DisplayOrder { get; set; }

        /// <summary>True when present, false when not present, null when not answered yet.</summary>
        public bool? RollCallValue { get; set; }

        /// <summary>When the person was marked.</summary>
        public DateTime? Timestamp { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateUpdated { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }

        /// <summary>Asks the server to record the mark as the user's attendance.</summary>
        public bool UpdateTimestampAndAttendance { get; set; }

        /// <summary>Asks the server to record the mark as the user's last arrival.</summary>
        public bool UpdateUserLastArrivalDate { get; set; }

        /// <summary>The person's status row; set by the program, not stored.</summary>
        public BDUsersStatuses UserStatus { get; set; }

        /// <summary>"PRESENT", "NOT PRESENT", or empty when not answered yet.</summary>
        public string RollCallStatusText
        {
            get
            {
                if (RollCallValue == true)
                    return "PRESENT";
                if (RollCallValue == false)
                    return "NOT PRESENT";
                return string.Empty;
            }
        }
    }
}

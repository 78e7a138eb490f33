using System;
using GlobalLibrary;

namespace DAEIOBoard.BasicData
{
    /// <summary>A roll call profile: which people a roll call takes and how it is shown.</summary>
    public class BDRollCallViews
    {
        public Guid RollCallViewSys { get; set; }

        public int OrganizationSys { get; set; }

        public string RollCallViewName { get; set; }

        public int MaxNumOfColumns { get; set; }

        public bool AllowChangeGroupSys { get; set; }

        public int? FilterGroupSys { get; set; }

        public UserNameSortOrderModes SortOrderMode { get; set; }

        public int? FontSize { get; set; }

        /// <summary>Hex colour without "#".</summary>
        public string FontColor { get; set; }

        public UserTypeBitLegendModes UserTypeBitLegendMode { get; set; }

        /// <summary>False when the profile is deleted.</summary>
        public bool CurrentValue { get; set; }

        public DateTime DateCreated { get; set; }

        public int CreatedByUserSys { get; set; }

        public DateTime DateUpdated { get; set; }

        public int UpdatedByUserSys { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }
    }

    /// <summary>A filter of a roll call profile.</summary>
    public class BDRollCallViewFilters
    {
        public Guid RollCallViewFilterSys { get; set; }

        public Guid RollCallViewSys { get; set; }

        public RollCallFilterTypes RollCallFilterType { get; set; }

        /// <summary>The key of the filtered entity.</summary>
        public int EntitySys { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }
    }

    /// <summary>A filter of a roll call.</summary>
    public class BDRollCallFilters
    {
        public Guid RollCallFilterSys { get; set; }

        public Guid RollCallHeaderSys { get; set; }

        public RollCallFilterTypes RollCallFilterType { get; set; }

        /// <summary>The key of the filtered entity.</summary>
        public int EntitySys { get; set; }

        /// <summary>Set when a change made on this device is still to be sent by the sync engine.</summary>
        public bool SyncRequired { get; set; }
    }

    /// <summary>A possible roll call mark and its name.</summary>
    public class BDRollCallStatuses
    {
        public bool? RollCallValue { get; set; }

        public string RollCallStatusName { get; set; }
    }
}

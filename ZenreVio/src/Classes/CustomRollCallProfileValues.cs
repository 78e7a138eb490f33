using System.Collections.Generic;
using DAEIOBoard.BasicData;
using GlobalLibrary;

namespace ZenreVio.Classes
{
    /// <summary>
    /// The filters and sort order of a roll call set up by hand rather than from a saved profile.
    /// An empty list means every entry of that kind.
    /// </summary>
    public class CustomRollCallProfileValues
    {
        public List<BDItem<int>> Groups { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> Statuses { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusTypes { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusLocations { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> OrganizationLocations { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> UserTypes { get; } = new List<BDItem<int>>();
        public UserNameSortOrderModes SortOrder { get; set; }

        /// <summary>
        /// Set once the values were filled from a roll call's stored filters, so they are not
        /// loaded again over the user's edits.
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Empties every list in place, resets the sort order and marks the values not loaded.
        /// </summary>
        public void Clear()
        {
            Groups.Clear();
            Statuses.Clear();
            StatusTypes.Clear();
            StatusLocations.Clear();
            OrganizationLocations.Clear();
            UserTypes.Clear();
            SortOrder = default(UserNameSortOrderModes);
            IsLoaded = false;
        }
    }
}

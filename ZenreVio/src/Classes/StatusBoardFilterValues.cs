using System.Collections.Generic;
using DAEIOBoard.BasicData;

namespace ZenreVio.Classes
{
    /// <summary>
    /// The filter the status board (or the roll call people list) is shown with. The lists are
    /// created once and only ever cleared and refilled, so screens can hold on to them. An empty
    /// list means no restriction for that field.
    /// </summary>
    public class StatusBoardFilterValues
    {
        public string Name { get; set; } = "";
        public string Ext { get; set; } = "";
        public List<BDItem<int>> Groups { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> Statuses { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusTypes { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusLocations { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> OrganizationLocations { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> UserTypes { get; } = new List<BDItem<int>>();
        public List<BDItem<bool?>> RollCallStatuses { get; } = new List<BDItem<bool?>>();

        /// <summary>
        /// True when any field narrows the list: a name or extension text, or a choice in any
        /// list.
        /// </summary>
        public bool HasFilters
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Name) || !string.IsNullOrWhiteSpace(Ext) ||
                    Groups.Count > 0 || Statuses.Count > 0 || StatusTypes.Count > 0 || StatusLocations.Count > 0 ||
                    OrganizationLocations.Count > 0 || UserTypes.Count > 0 || RollCallStatuses.Count > 0;
            }
        }

        /// <summary>
        /// Removes every filter. The lists are emptied in place.
        /// </summary>
        public void Clear()
        {
            Name = "";
            Ext = "";
            Groups.Clear();
            Statuses.Clear();
            StatusTypes.Clear();
            StatusLocations.Clear();
            OrganizationLocations.Clear();
            UserTypes.Clear();
            RollCallStatuses.Clear();
        }
    }
}

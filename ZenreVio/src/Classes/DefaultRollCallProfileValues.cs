using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DAEIOBoard.BasicData;
using GlobalLibrary;

namespace ZenreVio.Classes
{
    /// <summary>
    /// The roll call profile being edited. BuildBaseImage records the values as loaded or saved,
    /// and HasChange tells whether they were edited since. An empty list means every entry of
    /// that kind.
    /// </summary>
    public class DefaultRollCallProfileValues
    {
        private string baseImage;

        public DefaultRollCallProfileValues()
        {
            Clear(true);
        }

        public Guid? RollCallViewSys { get; set; }
        public string ViewName { get; set; }
        public int ViewFontSize { get; set; }
        public int NumOfColumns { get; set; }
        public Color FontColor { get; set; }
        public int? GroupSys { get; set; }
        public bool ChangeGroup { get; set; }
        public UserNameSortOrderModes SortOrder { get; set; }
        public List<BDItem<int>> UserTypes { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> Statuses { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusTypes { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> StatusLocations { get; } = new List<BDItem<int>>();
        public List<BDItem<int>> OrganizationLocations { get; } = new List<BDItem<int>>();

        /// <summary>
        /// True when any value differs from the last base image. Lists are compared by their Sys
        /// values, in any order.
        /// </summary>
        public bool HasChange
        {
            get { return GetImage() != baseImage; }
        }

        /// <summary>
        /// Empties the profile: no id, blank name, white font, no group and empty lists (emptied
        /// in place). With resetBaseImage the empty profile also becomes the base image, so it
        /// counts as unchanged.
        /// </summary>
        public void Clear(bool resetBaseImage)
        {
            RollCallViewSys = null;
            ViewName = "";
            ViewFontSize = 0;
            NumOfColumns = 0;
            FontColor = Colors.White;
            GroupSys = null;
            ChangeGroup = false;
            SortOrder = default(UserNameSortOrderModes);
            UserTypes.Clear();
            Statuses.Clear();
            StatusTypes.Clear();
            StatusLocations.Clear();
            OrganizationLocations.Clear();

            if (resetBaseImage)
                BuildBaseImage();
        }

        /// <summary>
        /// Records the current values as the ones HasChange compares against.
        /// </summary>
        public void BuildBaseImage()
        {
            baseImage = GetImage();
        }

        private string GetImage()
        {
            return string.Join("|", RollCallViewSys, ViewName ?? "", ViewFontSize, NumOfColumns, FontColor, GroupSys, ChangeGroup, SortOrder,
                SysList(UserTypes), SysList(Statuses), SysList(StatusTypes), SysList(StatusLocations), SysList(OrganizationLocations));
        }

        private static string SysList(List<BDItem<int>> list)
        {
            return string.Join(",", list.Select(x => x.Sys).OrderBy(x => x));
        }
    }
}

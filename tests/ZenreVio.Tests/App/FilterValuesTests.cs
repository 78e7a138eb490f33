using System.Collections.Generic;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using Xunit;
using ZenreVio.Classes;

namespace ZenreVio.Tests.App
{
    public class FilterValuesTests
    {
        [Fact]
        public void StatusBoardFilterReportsAndClearsFiltersInPlace()
        {
            var values = new StatusBoardFilterValues();
            Assert.False(values.HasFilters);

            // FilterListUC keeps the live list and refills it in place.
            List<BDItem<int>> groups = values.Groups;
            groups.Add(new BDItem<int> { Sys = 3, Name = "Floor 3" });
            Assert.True(values.HasFilters);

            values.Clear();
            Assert.False(values.HasFilters);
            Assert.Same(groups, values.Groups);
            Assert.Empty(groups);

            // SearchUC / RollCallListFilterUC store the typed name; a name alone is a filter.
            values.Name = "ann";
            Assert.True(values.HasFilters);
            values.RollCallStatuses.Add(new BDItem<bool?> { Sys = null, Name = "Unknown" });
            values.Clear();
            Assert.Equal("", values.Name);
            Assert.Empty(values.RollCallStatuses);
            Assert.False(values.HasFilters);
        }

        [Fact]
        public void CustomProfileClearForgetsLoadedFilters()
        {
            // NewRollCallUC fills the values once (IsLoaded) and Cancel clears them.
            var values = new CustomRollCallProfileValues();
            values.StatusTypes.Add(new BDItem<int> { Sys = 1, Name = "In" });
            values.SortOrder = UserNameSortOrderModes.FirstNameLastName;
            values.IsLoaded = true;

            List<BDItem<int>> statusTypes = values.StatusTypes;
            values.Clear();

            Assert.False(values.IsLoaded);
            Assert.Empty(values.StatusTypes);
            Assert.Same(statusTypes, values.StatusTypes);
            Assert.Equal(UserNameSortOrderModes.LastNameFirstName, values.SortOrder);
        }
    }
}

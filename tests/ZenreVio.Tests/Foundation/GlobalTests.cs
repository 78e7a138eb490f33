using GlobalLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class GlobalTests
    {
        [Fact]
        public void SortOrderColumnsFollowTheMode()
        {
            Assert.Equal("FirstName, LastName", Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.FirstNameLastName));
            Assert.Equal("LastName, FirstName", Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.LastNameFirstName));
            // StatusBoardUC passes None when there is no roll call header.
            Assert.Equal("LastName, FirstName", Global.FormatUserNameSortOrderColumns(UserNameSortOrderModes.None));
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using Xunit;

namespace ZenreVio.Tests.Startup
{
    /// <summary>
    /// The local database and first sync of App.OnStartup, in its order, for a kiosk whose
    /// connection settings are already made, against the server stand-in on a loopback port.
    /// </summary>
    [Collection("DASettings")]
    public class StartupTests : DataFolderTest
    {
        public StartupTests()
            : base("Startup")
        {
            StartServer();
            DACommon.DataFolder = Path.Combine(folder, "kiosk");
            DASettings.WebServiceAddress = address;
            DASettings.AdminUserName = "admin";
            DASettings.AdminPassword = "admin";
            DASettings.OrganizationSys = 1;
        }

        /// <summary>
        /// The database steps and the sync that App.OnStartup runs, given whether the files are new;
        /// returns the splash messages.
        /// </summary>
        private static List<string> Start(bool isNewDBFiles)
        {
            var messages = new List<string>();
            ProgressChangedEventHandler progress = (s, e) => { lock (messages) messages.Add(string.Format("{0}% {1}", e.ProgressPercentage, e.UserState)); };
            Local.UpgradeDBProgressChanged += progress;
            Engine.ProgressChanged += progress;
            try
            {
                Assert.Equal(isNewDBFiles, Local.CreateDBFiles());
                Local.TestConnection();
                Local.ExecuteDBUpgradeScript(isNewDBFiles);
                Assert.Null(Sync(SyncEngineRunMode.SyncWithOfflineUpdates));
                lock (messages)
                    return messages.ToList();
            }
            finally
            {
                Local.UpgradeDBProgressChanged -= progress;
                Engine.ProgressChanged -= progress;
            }
        }

        private static string FirstNameOf(int contactSys)
        {
            return Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: contactSys)).Single().FirstName;
        }

        [Fact]
        public void Start_NewThenOlderDatabase_MakesSyncsAndUpgradesIt()
        {
            // First start: new files, the whole script and a first sync.
            List<string> first = Start(true);
            Assert.Equal("0% Upgrading the local database", first.First());
            Assert.Contains("100% Local database upgraded", first);
            Assert.Equal("100% Synchronization completed", first.Last());
            Assert.NotNull(DASettings.LastSynchDate);
            Assert.Equal("Chloe", FirstNameOf(3));
            Assert.Equal(3, Local.LoadSQL<BDRollCallStatuses>(Local.GetRollCallStatusesQuery()).Count);

            // A file of an older version lacks a column: the files are kept, the script adds the
            // column and the startup sync receives the table again, so the rows get their values.
            Local.ExecuteNonQuery("ALTER TABLE UsersStatuses DROP COLUMN FirstName");
            Assert.Contains("100% Local database upgraded", Start(false));
            Assert.Equal("Chloe", FirstNameOf(3));
            Assert.Equal(5, Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 })).Count);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
        /// App.InitApplication's handlers, then the startup task's database steps and sync. Returns
        /// whether the files were new, the splash messages and, when a sync ran, its result.
        /// </summary>
        private static (bool isNewDBFiles, List<string> messages, RunWorkerCompletedEventArgs sync) StartLikeApp(string assemblyVersion)
        {
            var messages = new List<string>();
            var completed = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            ProgressChangedEventHandler progress = (s, e) => { lock (messages) messages.Add(string.Format("{0}% {1}", e.ProgressPercentage, e.UserState)); };
            RunWorkerCompletedEventHandler done = (s, e) => completed.TrySetResult(e);
            Local.UpgradeDBProgressChanged += progress;
            DACommon.CurrentObject.SyncEngine.ProgressChanged += progress;
            DACommon.CurrentObject.SyncEngine.SynchronizationCompleted += done;
            try
            {
                if (DASettings.LocalDBVersion == "")
                    Local.RemoveDBFiles();
                bool isNewDBFiles = Local.CreateDBFiles();
                Local.TestConnection();
                if (DASettings.LocalDBVersion != assemblyVersion | isNewDBFiles)
                {
                    Local.ExecuteDBUpgradeScript(isNewDBFiles);
                    DASettings.LocalDBVersion = assemblyVersion;
                }

                // MainWindow.HasValidConfigurations
                bool started = false;
                if (DASettings.OrganizationSys > 0 && !string.IsNullOrEmpty(DASettings.WebServiceAddress)
                    && !string.IsNullOrEmpty(DASettings.AdminUserName) && !string.IsNullOrEmpty(DASettings.AdminPassword))
                {
                    if (isNewDBFiles || DASettings.EnableAutoSynch)
                    {
                        DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.SyncWithOfflineUpdates);
                        started = true;
                    }
                }
                if (started)
                    Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(60)), "The sync did not complete.");
                lock (messages)
                    return (isNewDBFiles, messages.ToList(), started ? completed.Task.Result : null);
            }
            finally
            {
                Local.UpgradeDBProgressChanged -= progress;
                DACommon.CurrentObject.SyncEngine.ProgressChanged -= progress;
                DACommon.CurrentObject.SyncEngine.SynchronizationCompleted -= done;
            }
        }

        private static string FirstNameOf(int contactSys)
        {
            return Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: contactSys)).Single().FirstName;
        }

        [Fact]
        public void Start_NewThenOlderDatabase_MakesSyncsAndUpgradesIt()
        {
            // First start: no database version yet, so new files, the whole script and a first sync.
            var first = StartLikeApp("2.0.0.0");
            Assert.True(first.isNewDBFiles);
            Assert.Null(first.sync.Error);
            Assert.Equal("0% Upgrading the local database", first.messages.First());
            Assert.Contains("100% Local database upgraded", first.messages);
            Assert.Equal("100% Synchronization completed", first.messages.Last());
            Assert.Equal("2.0.0.0", DASettings.LocalDBVersion);
            Assert.NotNull(DASettings.LastSynchDate);
            Assert.Equal("Chloe", FirstNameOf(3));
            Assert.Equal(3, Local.LoadSQL<BDRollCallStatuses>(Local.GetRollCallStatusesQuery()).Count);

            // Same version, auto sync off: the files are kept, no script and no sync.
            var second = StartLikeApp("2.0.0.0");
            Assert.False(second.isNewDBFiles);
            Assert.Empty(second.messages);
            Assert.Null(second.sync);

            // A file of an older version lacks a column: the script adds it and the startup sync
            // receives the table again, so the rows get their values.
            Local.ExecuteNonQuery("ALTER TABLE UsersStatuses DROP COLUMN FirstName");
            DASettings.LocalDBVersion = "1.0.0.0";
            DASettings.EnableAutoSynch = true;
            var upgraded = StartLikeApp("2.0.0.0");
            Assert.False(upgraded.isNewDBFiles);
            Assert.Null(upgraded.sync.Error);
            Assert.Contains("100% Local database upgraded", upgraded.messages);
            Assert.Equal("Chloe", FirstNameOf(3));
            Assert.Equal(5, Local.LoadSQL(Local.GetUsersStatusesQuery(userActive: new List<int> { 1 })).Count);
        }

    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using Xunit;

namespace ZenreVio.Tests.SyncJobs
{
    /// <summary>
    /// Pushing each local change to the server right away, against the server stand-in on a
    /// loopback port, with the local database in a temporary data folder.
    /// </summary>
    [Collection("DASettings")]
    public class SyncJobsTests : DataFolderTest
    {
        public SyncJobsTests()
            : base("SyncJobs")
        {
        }

        [Fact]
        public async Task GroupMoves_MadeDuringASync_ReachTheServer()
        {
            StartServer();
            UseFreshLocalDatabase("kiosk1");
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            DASettings.EnableAutoSynch = DASettings.SetGroupTo = true;
            DASettings.SetGroupToGroupSys = 3;

            // Anna is moved to the mustered group, which starts a sync; Ben is moved while that
            // sync runs, and his request makes one more run, busy all along.
            var done = new TaskCompletionSource<bool>();
            var ends = new List<(Exception, bool)>();
            RunWorkerCompletedEventHandler handler = (sender, e) => { lock (ends) { ends.Add((e.Error, Engine.IsBusy)); if (ends.Count == 2) done.TrySetResult(true); } };
            Engine.SynchronizationCompleted += handler;
            try
            {
                Functions.UpdateUserGroupAccordingToDefaultRollCallView(1);
                Assert.True(Engine.IsBusy);
                Functions.UpdateUserGroupAccordingToDefaultRollCallView(2);
                await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            }
            finally
            {
                Engine.SynchronizationCompleted -= handler;
            }
            Assert.Equal(new (Exception, bool)[] { (null, true), (null, false) }, ends);

            // A second kiosk receives both moves.
            UseFreshLocalDatabase("kiosk2");
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));
            foreach (int contactSys in new[] { 1, 2 })
            {
                BDUsersStatuses moved = Local.LoadSQL(Local.GetUsersStatusesQuery(contactSys: contactSys)).Single();
                Assert.Equal(("3", "Mustered"), (moved.GroupSysList, moved.GroupList));
            }
        }
    }
}

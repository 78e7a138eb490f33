using System;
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
            // sync runs, and his own sync is refused because one is going on.
            var done = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            int completions = 0;
            RunWorkerCompletedEventHandler handler = (sender, e) => { System.Threading.Interlocked.Increment(ref completions); done.TrySetResult(e); };
            Engine.SynchronizationCompleted += handler;
            try
            {
                Functions.UpdateUserGroupAccordingToDefaultRollCallView(1);
                Assert.True(Engine.IsBusy);
                Functions.UpdateUserGroupAccordingToDefaultRollCallView(2);
                Assert.Null((await done.Task.WaitAsync(TimeSpan.FromSeconds(60))).Error);
            }
            finally
            {
                Engine.SynchronizationCompleted -= handler;
            }
            Assert.Equal(1, completions);
            Assert.False(Engine.IsBusy);

            // The next sync sends what is still waiting.
            Assert.Null(Sync(SyncEngineRunMode.LocalToServerOnly));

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

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DAEIOBoard;
using DAEIOBoard.BasicData;
using HelperLibrary;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenreVio.Tests.SyncJobs
{
    /// <summary>
    /// MainWindow's sync jobs (auto update, offline and reconnect) against the server stand-in on
    /// a loopback port, with the local database in a temporary data folder.
    /// </summary>
    [Collection("DASettings")]
    public class SyncJobsTests : DataFolderTest
    {
        public SyncJobsTests()
            : base("SyncJobs")
        {
        }

        [Fact]
        public async Task Newer_version_published_by_the_server_is_found_and_downloaded_from_it()
        {
            // The server publishes a newer Emergency Mustering (interface 8) with its installer.
            StartServer(seed =>
            {
                JObject version = seed["Versions"].Cast<JObject>().Single(x => (int)x["InterfaceSys"] == 8);
                version["VersionString"] = version["RecommendedVersion"] = "1.2.0.0";
            });
            string downloads = Path.Combine(folder, "server", "Downloads");
            Directory.CreateDirectory(downloads);
            byte[] installer = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(downloads, "EmergencyMusteringSetup.msi"), installer);
            UseFreshLocalDatabase("kiosk");

            // MainWindow.timerSyncToServer_Tick: SynchronizeAsync(), then IsUpdateRequired.
            Assert.Null(Sync(SyncEngineRunMode.Default));
            List<BDVersions> latestVersion = Engine.ServerVersions.Where(x => { return x.InterfaceSys == 8; }).ToList();
            Assert.Single(latestVersion);
            BDVersions versionCheck = latestVersion.First();
            // CurrentVersion is the program's own version (AssemblyInfo.cs).
            Assert.True(new PVersion("1.0.0.0") < versionCheck.RecommendedVersion);
            Assert.False(new PVersion("1.2.0.0") < versionCheck.RecommendedVersion);
            Assert.Equal("1.2.0.0", versionCheck.VersionString);

            // The download address is on the server the kiosk syncs with.
            Assert.Equal(new Uri(address).Authority, new Uri(versionCheck.HttpURL).Authority);

            // httpUpdateWorker.DownloadFileAsync(new Uri(VersionCheck.HttpURL), DestinationFilePath).
            string destinationFilePath = Path.Combine(folder, "temp") + Path.DirectorySeparatorChar + versionCheck.FTPUpdateFileName;
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
            Assert.False(File.Exists(destinationFilePath));
            var completed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            var percentages = new List<int>();
#pragma warning disable SYSLIB0014 // MainWindow downloads with WebClient.
            using (var httpUpdateWorker = new WebClient())
#pragma warning restore SYSLIB0014
            {
                httpUpdateWorker.DownloadProgressChanged += (sender, e) => { lock (percentages) percentages.Add(e.ProgressPercentage); };
                httpUpdateWorker.DownloadFileCompleted += (sender, e) => completed.TrySetResult(e);
                await Task.Run(() => httpUpdateWorker.DownloadFileAsync(new Uri(versionCheck.HttpURL), destinationFilePath));
                Assert.Null((await completed.Task.WaitAsync(TimeSpan.FromSeconds(60))).Error);
            }
            Assert.Equal(installer, File.ReadAllBytes(destinationFilePath));
            lock (percentages)
                Assert.Equal(100, percentages.Max());
        }

        [Fact]
        public async Task Changes_made_offline_or_during_a_sync_reach_the_server_once_connected()
        {
            StartServer();
            UseFreshLocalDatabase("kiosk1");
            Assert.Null(Sync(SyncEngineRunMode.FullLoadRequired));

            // The server cannot be reached.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DASettings.WebServiceAddress = closed;

            // Anna is moved to the mustered group (Functions.UpdateUserGroupAccordingToDefaultRollCallView);
            // its sync fails, which MainWindow takes as disconnected.
            Local.ExecuteNonQuery(Local.UpdateUserGroupQuery(1, 3, true, true), false);
            Exception error = Sync(SyncEngineRunMode.Default);
            Assert.True(DAServer.IsConnectionLostException(error));
            Assert.True(DAServer.IsConnectionLostException(Record.Exception(() => DAServer.TestConnection(DASettings.WebServiceAddress))));

            // The connection check finds the server again and auto sync resumes; Ben is moved
            // while that sync runs; his requests make one more run, busy all along.
            DASettings.WebServiceAddress = address;
            Assert.True(DAServer.TestConnection(DASettings.WebServiceAddress));
            var done = new TaskCompletionSource<bool>();
            var ends = new List<(Exception, bool)>();
            RunWorkerCompletedEventHandler handler = (sender, e) => { lock (ends) { ends.Add((e.Error, Engine.IsBusy)); if (ends.Count == 2) done.TrySetResult(true); } };
            Engine.SynchronizationCompleted += handler;
            try
            {
                Engine.SynchronizeAsync(SyncEngineRunMode.ScheduledAutoSync);
                Local.ExecuteNonQuery(Local.UpdateUserGroupQuery(2, 3, true, true), false);
                Engine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
                Engine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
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

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DAEIOBoard;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenreVio.Tests
{
    /// <summary>
    /// Base of the tests that keep the program's data folder, and so its settings and local
    /// database, in a fresh temporary folder; some also start the EIO Board server stand-in there,
    /// in-process on a free loopback port. DACommon.DataFolder and DASettings are shared, so the
    /// derived classes are in the "DASettings" collection.
    /// </summary>
    public abstract class DataFolderTest : IDisposable
    {
        private readonly string savedDataFolder = DACommon.DataFolder;
        protected readonly string folder;
        protected WebApplication server;
        protected string address;

        protected static DALocal Local
        {
            get { return DACommon.CurrentObject.DALocal; }
        }

        protected static SyncEngine Engine
        {
            get { return DACommon.CurrentObject.SyncEngine; }
        }

        protected DataFolderTest(string name)
        {
            folder = Path.Combine(Path.GetTempPath(), "ZenreVio.Tests." + name + "." + Guid.NewGuid().ToString("N"));
            DACommon.DataFolder = folder;
        }

        public void Dispose()
        {
            server?.StopAsync().GetAwaiter().GetResult();
            DACommon.DataFolder = savedDataFolder;
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Starts the stand-in with a database of its own in the "server" folder, seeded from its own
        /// data file, changed first by <paramref name="changeSeed"/> when given.
        /// </summary>
        protected void StartServer(Action<JObject> changeSeed = null)
        {
            string serverFolder = Path.Combine(folder, "server");
            string[] arguments = { "--urls", "http://127.0.0.1:0", "--Database", Path.Combine(serverFolder, "EioBoardServer.db") };
            if (changeSeed != null)
            {
                Directory.CreateDirectory(serverFolder);
                JObject seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EioBoardServer.seed.json")));
                changeSeed(seed);
                string seedFile = Path.Combine(serverFolder, "seed.json");
                File.WriteAllText(seedFile, seed.ToString());
                arguments = arguments.Concat(new[] { "--SeedFile", seedFile }).ToArray();
            }
            server = EioBoardServer.Program.Build(arguments);
            server.StartAsync().GetAwaiter().GetResult();
            address = server.Urls.First();
        }

        /// <summary>A new local database, made as App.OnStartup makes it, with the connection settings of the settings page.</summary>
        protected void UseFreshLocalDatabase(string name)
        {
            DACommon.DataFolder = Path.Combine(folder, name);
            Assert.True(Local.CreateDBFiles());
            Local.TestConnection();
            Local.ExecuteDBUpgradeScript(true);
            DASettings.WebServiceAddress = address;
            DASettings.AdminUserName = "admin";
            DASettings.AdminPassword = "admin";
        }

        /// <summary>Starts a sync as the program does and waits for SynchronizationCompleted; returns its error.</summary>
        protected static Exception Sync(SyncEngineRunMode mode)
        {
            var done = new TaskCompletionSource<RunWorkerCompletedEventArgs>();
            RunWorkerCompletedEventHandler handler = (sender, e) => done.TrySetResult(e);
            Engine.SynchronizationCompleted += handler;
            try
            {
                Engine.SynchronizeAsync(mode);
                Assert.True(Engine.IsBusy);
                Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "The sync did not complete.");
                Assert.False(Engine.IsBusy);
                return done.Task.Result.Error;
            }
            finally
            {
                Engine.SynchronizationCompleted -= handler;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using DAEIOBoard.BasicData;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    /// <summary>
    /// Keeps the local database in step with the EIO Board server. A run sends the local rows
    /// flagged SyncRequired, then (unless LocalToServerOnly) receives the server's tables into
    /// the local database, the server's published versions and the organisation settings. Runs
    /// on a worker; its events are raised on that worker.
    /// </summary>
    public class SyncEngine
    {
        /// <summary>Tables sent to the server, each parent before its children.</summary>
        private static readonly string[] SentTables =
        {
            "RollCallHeaders", "RollCallDetails", "RollCallFilters", "RollCallViews", "RollCallViewFilters", "UsersStatuses"
        };

        /// <summary>
        /// Tables whose rows are sent as the whole set of their parent (the filters are deleted
        /// and written again on each change), with the parent's table. The key of the parent is
        /// the column that links them.
        /// </summary>
        private static readonly Dictionary<string, string> ParentTables = new Dictionary<string, string>
        {
            ["RollCallFilters"] = "RollCallHeaders",
            ["RollCallViewFilters"] = "RollCallViews"
        };

        /// <summary>Tables received from the server, lookups first.</summary>
        private static readonly string[] ReceivedTables =
        {
            "Groups", "Locations", "StatusTypes", "Statuses", "UserTypes", "DataTypeFormats", "CustomColumns", "UsersStatuses",
            "RollCallViews", "RollCallViewFilters", "RollCallHeaders", "RollCallDetails", "RollCallFilters"
        };

        private readonly object gate = new object();
        private bool isBusy;
        private SyncEngineRunMode? pending;
        private List<BDVersions> serverVersions;

        /// <summary>Progress of a run: a percentage and a message as UserState.</summary>
        public event ProgressChangedEventHandler ProgressChanged;

        /// <summary>Raised when a run ends; Error is what made it fail, null when it succeeded.</summary>
        public event RunWorkerCompletedEventHandler SynchronizationCompleted;

        /// <summary>True from the moment a run is started until it and the runs asked for meanwhile have ended.</summary>
        public bool IsBusy
        {
            get
            {
                lock (gate)
                {
                    return isBusy;
                }
            }
        }

        /// <summary>The server address of the current or last run.</summary>
        public string CurrentServer { get; private set; }

        /// <summary>The user name of the current or last run.</summary>
        public string CurrentUsername { get; private set; }

        /// <summary>The password of the current or last run.</summary>
        public string CurrentPassword { get; private set; }

        /// <summary>
        /// The program versions the server publishes, as last received; kept in the local
        /// database, so they are known offline too.
        /// </summary>
        public IEnumerable<BDVersions> ServerVersions
        {
            get
            {
                lock (gate)
                {
                    if (serverVersions == null)
                        serverVersions = LoadVersions();
                    return serverVersions;
                }
            }
        }

        public void SynchronizeAsync()
        {
            SynchronizeAsync(SyncEngineRunMode.Default);
        }

        /// <summary>
        /// Starts a run on a worker and returns at once, with IsBusy set. While a run is going
        /// on, one more run follows it, of the widest mode asked for meanwhile.
        /// </summary>
        public void SynchronizeAsync(SyncEngineRunMode mode)
        {
            lock (gate)
            {
                if (isBusy)
                {
                    if (pending == null || Scope(mode) > Scope(pending.Value))
                        pending = mode;
                    return;
                }
                isBusy = true;
            }
            Task.Run(() => Run(mode));
        }

        private static int Scope(SyncEngineRunMode mode)
        {
            return mode == SyncEngineRunMode.FullLoadRequired ? 3 : mode == SyncEngineRunMode.Full ? 2 : mode == SyncEngineRunMode.LocalToServerOnly ? 0 : 1;
        }

        private void Run(SyncEngineRunMode mode)
        {
            Exception error = null;
            try
            {
                Synchronize(mode);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            SyncEngineRunMode? next;
            lock (gate)
            {
                next = pending;
                pending = null;
                isBusy = next != null;
            }
            SynchronizationCompleted?.Invoke(this, new RunWorkerCompletedEventArgs(null, error, false));
            if (next != null)
                Task.Run(() => Run(next.Value));
        }

        private void Synchronize(SyncEngineRunMode mode)
        {
            DALocal local = DACommon.CurrentObject.DALocal;
            string server = CurrentServer = DASettings.WebServiceAddress;
            string userName = CurrentUsername = DASettings.AdminUserName;
            string password = CurrentPassword = DASettings.AdminPassword;
            int batchSize = DASettings.EnableBatchSync && DASettings.BatchSize > 0 ? DASettings.BatchSize : 0;
            bool receive = mode != SyncEngineRunMode.LocalToServerOnly;
            int steps = SentTables.Length + (receive ? ReceivedTables.Length + 1 : 0);
            int step = 0;

            OnProgressChanged(0, "Connecting to the server");
            JToken login = DAServer.Authenticate(server, userName, password);
            if (login.Type == JTokenType.Null)
                throw new AuthenticationException("Invalid User Name or Password.");
            DASettings.ApplyServerSettings(login);

            // Sending.
            List<DATable> sent = SentTables.Select(DALocal.GetTable).ToList();
            local.MarkRowsSending(sent);
            foreach (DATable table in sent)
            {
                OnProgressChanged(++step * 100 / (steps + 1), "Sending " + table.Name);
                foreach (Tuple<List<JObject>, List<object>> batch in RowsToSend(local, table, batchSize))
                {
                    var arguments = new JObject { ["tableName"] = table.Name, ["rows"] = new JArray(batch.Item1) };
                    if (batch.Item2 != null)
                    {
                        arguments["replaceColumn"] = DALocal.GetTable(ParentTables[table.Name]).Keys[0];
                        arguments["replaceKeys"] = new JArray(batch.Item2);
                    }
                    Call(server, userName, password, "SaveRows", arguments);
                }
            }
            local.ClearRowsSent(sent);

            if (!receive)
            {
                OnProgressChanged(100, "Local changes sent");
                return;
            }

            // Receiving.
            bool fromStart = mode == SyncEngineRunMode.Full || mode == SyncEngineRunMode.FullLoadRequired;
            foreach (DATable table in ReceivedTables.Select(DALocal.GetTable))
            {
                OnProgressChanged(++step * 100 / (steps + 1), "Receiving " + table.Name);
                if (mode == SyncEngineRunMode.FullLoadRequired)
                    local.ClearServerRows(table);

                long version = fromStart ? 0 : local.GetSyncVersion(table);
                JToken answer;
                do
                {
                    answer = Call(server, userName, password, "GetRows", new JObject
                    {
                        ["tableName"] = table.Name,
                        ["sinceVersion"] = version,
                        ["take"] = batchSize
                    });
                    version = answer.Value<long>("Version");
                    local.StoreServerRows(table, answer["Rows"].Cast<JObject>(), answer["Deleted"].Cast<JObject>(), version);
                }
                while (answer.Value<bool>("More"));
            }

            OnProgressChanged(++step * 100 / (steps + 1), "Receiving versions");
            JToken versions = Call(server, userName, password, "GetVersions", new JObject());
            local.ReplaceRows(DALocal.GetTable(typeof(BDVersions)), versions.Cast<JObject>());
            List<BDVersions> loaded = LoadVersions();
            lock (gate)
            {
                serverVersions = loaded;
            }

            DASettings.LastSynchDate = DateTime.Now;
            OnProgressChanged(100, "Synchronization completed");
        }

        /// <summary>
        /// The rows of a table to send, in batches of about batchSize rows (one batch when 0).
        /// Each batch comes with the parent keys whose whole set of rows it holds, or null for a
        /// table without parent. Users send only their key and what was changed on this device.
        /// </summary>
        private static IEnumerable<Tuple<List<JObject>, List<object>>> RowsToSend(DALocal local, DATable table, int batchSize)
        {
            List<JObject> rows = local.ReadRowsSending(table);

            if (ParentTables.TryGetValue(table.Name, out string parentName))
            {
                DATable parent = DALocal.GetTable(parentName);
                string link = parent.Keys[0];
                List<object> parents = local.ReadRowsSending(parent).Select(r => (object)(string)r[link])
                    .Concat(rows.Select(r => (object)(string)r[link])).Distinct().ToList();
                ILookup<string, JObject> children = local.ReadRowsWhereIn(table, link, parents).ToLookup(r => (string)r[link]);

                var batchRows = new List<JObject>();
                var batchParents = new List<object>();
                foreach (string key in parents.Cast<string>())
                {
                    List<JObject> set = children[key].ToList();
                    if (batchSize > 0 && batchParents.Count > 0 && batchRows.Count + set.Count > batchSize)
                    {
                        yield return Tuple.Create(batchRows, batchParents);
                        batchRows = new List<JObject>();
                        batchParents = new List<object>();
                    }
                    batchRows.AddRange(set.Select(WithoutFlags));
                    batchParents.Add(key);
                }
                if (batchParents.Count > 0)
                    yield return Tuple.Create(batchRows, batchParents);
                yield break;
            }

            if (table.Name == "UsersStatuses")
                rows = rows.Select(ChangedUserFields).Where(r => r.Count > 1).ToList();
            else
                rows = rows.Select(WithoutFlags).ToList();

            for (int i = 0; i < rows.Count; i += batchSize > 0 ? batchSize : rows.Count)
                yield return Tuple.Create(rows.Skip(i).Take(batchSize > 0 ? batchSize : rows.Count).ToList(), (List<object>)null);
        }

        private static JObject WithoutFlags(JObject row)
        {
            var copy = new JObject(row);
            foreach (string flag in DALocal.SyncFlagColumns)
                copy.Remove(flag);
            return copy;
        }

        /// <summary>The user's key with the group or status location that was changed on this device.</summary>
        private static JObject ChangedUserFields(JObject row)
        {
            var changed = new JObject { ["ContactSys"] = row["ContactSys"] };
            if (row.Value<bool>("GroupChanged"))
            {
                changed["GroupSysList"] = row["GroupSysList"];
                changed["GroupList"] = row["GroupList"];
            }
            if (row.Value<bool>("LocationChanged"))
            {
                changed["LocationSys"] = row["LocationSys"];
                changed["LocationName"] = row["LocationName"];
            }
            return changed;
        }

        private static JToken Call(string server, string userName, string password, string method, JObject arguments)
        {
            arguments["userName"] = userName;
            arguments["password"] = password;
            return DAServer.Call(server, method, arguments);
        }

        private static List<BDVersions> LoadVersions()
        {
            DATable table = DALocal.GetTable(typeof(BDVersions));
            return DACommon.CurrentObject.DALocal.LoadSQL<BDVersions>("SELECT " + string.Join(", ", table.Columns) + " FROM " + table.Name).ToList();
        }

        private void OnProgressChanged(int percent, string message)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, message));
        }
    }
}

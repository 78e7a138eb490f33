// Stand-in for the EIO Board server: its data and the service methods that DAEIOBoard calls.
// Everything is kept in one SQLite file, seeded from EioBoardServer.seed.json when the file is new.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EioBoardServer
{
    public class ServerStore
    {
        /// <summary>Version rows are shared by every organisation and kept under this one.</summary>
        private const int SharedOrganization = 0;
        private const string VersionsTable = "Versions";

        private readonly string connectionString;
        private readonly object gate = new object();

        public ServerStore(string databaseFile, string seedFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(databaseFile));
            Directory.CreateDirectory(folder);
            connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile, Pooling = false }.ToString();

            lock (gate)
            {
                using (SqliteConnection connection = Open())
                {
                    Execute(connection, null,
                        "CREATE TABLE IF NOT EXISTS Organizations (OrganizationSys INTEGER PRIMARY KEY, HealthCare INTEGER NOT NULL, " +
                        "DefaultRollCallProfile TEXT);" +
                        "CREATE TABLE IF NOT EXISTS Accounts (UserSys INTEGER PRIMARY KEY, OrganizationSys INTEGER NOT NULL, UserName TEXT NOT NULL, Password TEXT NOT NULL);" +
                        "CREATE TABLE IF NOT EXISTS TableKeys (TableName TEXT PRIMARY KEY, KeyColumns TEXT NOT NULL);" +
                        "CREATE TABLE IF NOT EXISTS Rows (TableName TEXT NOT NULL, OrganizationSys INTEGER NOT NULL, RowKey TEXT NOT NULL, " +
                        "Version INTEGER NOT NULL, Deleted INTEGER NOT NULL, Data TEXT NOT NULL, PRIMARY KEY (TableName, OrganizationSys, RowKey));");

                    if (Convert.ToInt64(Scalar(connection, "SELECT COUNT(*) FROM Accounts")) == 0)
                    {
                        Seed(connection, ParseObject(File.ReadAllText(seedFile)));
                    }
                }
            }
        }

        public static JObject ParseObject(string text)
        {
            // Dates stay as the text they were sent as, so rows come back exactly as stored.
            using (JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>Runs one service method and returns what goes into "d".</summary>
        public JToken Call(string method, JObject arguments, string baseAddress)
        {
            lock (gate)
            {
                using (SqliteConnection connection = Open())
                {
                    switch (method)
                    {
                        case "Ping":
                            return true;
                        case "Authenticate":
                            return Authenticate(connection, arguments);
                        case "GetVersions":
                            Login(connection, arguments);
                            return GetVersions(connection, baseAddress);
                        case "GetRows":
                            return GetRows(connection, Login(connection, arguments), arguments);
                        case "SaveRows":
                            return SaveRows(connection, Login(connection, arguments), arguments);
                        default:
                            throw new InvalidOperationException("Unknown web method name '" + method + "'.");
                    }
                }
            }
        }

        private SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>The organisation of the account named in the arguments, or null for a wrong login.</summary>
        private static int? FindAccount(SqliteConnection connection, JObject arguments, out int userSys)
        {
            userSys = 0;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT UserSys, OrganizationSys FROM Accounts WHERE UserName = @userName COLLATE NOCASE AND Password = @password";
                command.Parameters.AddWithValue("@userName", (string)arguments["userName"] ?? "");
                command.Parameters.AddWithValue("@password", (string)arguments["password"] ?? "");
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        return null;
                    }
                    userSys = reader.GetInt32(0);
                    return reader.GetInt32(1);
                }
            }
        }

        private static int Login(SqliteConnection connection, JObject arguments)
        {
            int userSys;
            int? organizationSys = FindAccount(connection, arguments, out userSys);
            if (organizationSys == null)
            {
                throw new AuthenticationException("Invalid User Name or Password.");
            }
            return organizationSys.Value;
        }

        /// <summary>The account and its organisation's settings, or null when the login is wrong.</summary>
        private static JToken Authenticate(SqliteConnection connection, JObject arguments)
        {
            int userSys;
            int? organizationSys = FindAccount(connection, arguments, out userSys);
            if (organizationSys == null)
            {
                return JValue.CreateNull();
            }

            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT HealthCare, DefaultRollCallProfile FROM Organizations WHERE OrganizationSys = @organizationSys";
                command.Parameters.AddWithValue("@organizationSys", organizationSys.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    return new JObject
                    {
                        ["UserSys"] = userSys,
                        ["OrganizationSys"] = organizationSys.Value,
                        ["HealthCare"] = reader.GetInt64(0) != 0,
                        ["DefaultRollCallProfile"] = reader.IsDBNull(1) ? null : reader.GetString(1),
                        // Minutes east of UTC of this server's clock.
                        ["ServerTimeZoneOffset"] = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes
                    };
                }
            }
        }

        private static JToken GetVersions(SqliteConnection connection, string baseAddress)
        {
            JArray versions = new JArray();
            foreach (JObject row in ReadRows(connection, VersionsTable, SharedOrganization, 0, 0).Where(x => !x.Deleted).Select(x => x.Data))
            {
                string url = (string)row["HttpURL"];
                if (url != null && url.StartsWith("/"))
                {
                    row["HttpURL"] = baseAddress + url;
                }
                versions.Add(row);
            }
            return versions;
        }

        /// <summary>
        /// Rows of one table changed after sinceVersion, oldest change first, at most take rows
        /// (all when take is 0). Rows holds the rows stored, Deleted the last state of rows
        /// removed since; Version is the last change returned; More tells that a full batch was
        /// returned and more may follow.
        /// </summary>
        private static JToken GetRows(SqliteConnection connection, int organizationSys, JObject arguments)
        {
            string tableName = (string)arguments["tableName"];
            KeyColumns(connection, tableName);
            long sinceVersion = (long?)arguments["sinceVersion"] ?? 0;
            int take = (int?)arguments["take"] ?? 0;

            List<StoredRow> rows = ReadRows(connection, tableName, organizationSys, sinceVersion, take);
            return new JObject
            {
                ["Rows"] = new JArray(rows.Where(x => !x.Deleted).Select(x => x.Data)),
                ["Deleted"] = new JArray(rows.Where(x => x.Deleted).Select(x => x.Data)),
                ["Version"] = rows.Count == 0 ? sinceVersion : rows[rows.Count - 1].Version,
                ["More"] = take > 0 && rows.Count == take
            };
        }

        /// <summary>
        /// Stores the given rows by their key; a row already there is merged with the new values.
        /// With replaceColumn, the given rows are the whole set for the replaceKeys values of that
        /// column: the other stored rows with one of those values are removed.
        /// </summary>
        private static JToken SaveRows(SqliteConnection connection, int organizationSys, JObject arguments)
        {
            string tableName = (string)arguments["tableName"];
            string[] keyColumns = KeyColumns(connection, tableName);
            JArray rows = (JArray)arguments["rows"] ?? new JArray();
            string replaceColumn = (string)arguments["replaceColumn"];

            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                HashSet<string> saved = new HashSet<string>();
                foreach (JObject row in rows.Cast<JObject>())
                {
                    saved.Add(StoreRow(connection, transaction, tableName, organizationSys, keyColumns, row, false));
                }

                if (!string.IsNullOrEmpty(replaceColumn))
                {
                    HashSet<string> replaced = new HashSet<string>(((JArray)arguments["replaceKeys"] ?? new JArray()).Select(Normalize));
                    foreach (StoredRow row in ReadRows(connection, tableName, organizationSys, 0, 0, transaction))
                    {
                        if (!row.Deleted && replaced.Contains(Normalize(row.Data[replaceColumn])) && !saved.Contains(row.RowKey))
                        {
                            StoreRow(connection, transaction, tableName, organizationSys, keyColumns, row.Data, true);
                        }
                    }
                }
                transaction.Commit();
            }
            return rows.Count;
        }

        private static string[] KeyColumns(SqliteConnection connection, string tableName)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT KeyColumns FROM TableKeys WHERE TableName = @tableName";
                command.Parameters.AddWithValue("@tableName", tableName ?? "");
                string keys = command.ExecuteScalar() as string;
                if (keys == null)
                {
                    throw new InvalidOperationException("Unknown table '" + tableName + "'.");
                }
                return keys.Split(',');
            }
        }

        private sealed class StoredRow
        {
            public string RowKey;
            public long Version;
            public bool Deleted;
            public JObject Data;
        }

        private static List<StoredRow> ReadRows(SqliteConnection connection, string tableName, int organizationSys, long sinceVersion, int take, SqliteTransaction transaction = null)
        {
            List<StoredRow> rows = new List<StoredRow>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT RowKey, Version, Deleted, Data FROM Rows WHERE TableName = @tableName AND OrganizationSys = @organizationSys AND Version > @sinceVersion ORDER BY Version LIMIT @take";
                command.Parameters.AddWithValue("@tableName", tableName);
                command.Parameters.AddWithValue("@organizationSys", organizationSys);
                command.Parameters.AddWithValue("@sinceVersion", sinceVersion);
                command.Parameters.AddWithValue("@take", take > 0 ? take : -1);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(new StoredRow
                        {
                            RowKey = reader.GetString(0),
                            Version = reader.GetInt64(1),
                            Deleted = reader.GetInt64(2) != 0,
                            Data = ParseObject(reader.GetString(3))
                        });
                    }
                }
            }
            return rows;
        }

        /// <summary>A value as text for keys and comparisons; Guids in one form whatever their case.</summary>
        private static string Normalize(JToken value)
        {
            string text = (string)value;
            Guid guid;
            return text != null && Guid.TryParse(text, out guid) ? guid.ToString("D") : text;
        }

        /// <summary>Stores a row (or, with deleted, marks it removed) under a new version; returns its key.</summary>
        private static string StoreRow(SqliteConnection connection, SqliteTransaction transaction, string tableName, int organizationSys, string[] keyColumns, JObject row, bool deleted)
        {
            string rowKey = string.Join("|", keyColumns.Select(column =>
            {
                string value = Normalize(row[column]);
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException("A row of '" + tableName + "' has no " + column + ".");
                }
                return value;
            }));

            JObject stored = null;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT Data FROM Rows WHERE TableName = @tableName AND OrganizationSys = @organizationSys AND RowKey = @rowKey";
                command.Parameters.AddWithValue("@tableName", tableName);
                command.Parameters.AddWithValue("@organizationSys", organizationSys);
                command.Parameters.AddWithValue("@rowKey", rowKey);
                string data = command.ExecuteScalar() as string;
                if (data != null)
                {
                    stored = ParseObject(data);
                }
            }

            if (stored == null || deleted)
            {
                stored = row;
            }
            else
            {
                stored.Merge(row, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
            }

            long version = Convert.ToInt64(Scalar(connection, "SELECT IFNULL(MAX(Version), 0) + 1 FROM Rows", transaction));
            Execute(connection, transaction,
                "INSERT OR REPLACE INTO Rows (TableName, OrganizationSys, RowKey, Version, Deleted, Data) VALUES (@tableName, @organizationSys, @rowKey, @version, @deleted, @data)",
                new Dictionary<string, object>
                {
                    ["@tableName"] = tableName,
                    ["@organizationSys"] = organizationSys,
                    ["@rowKey"] = rowKey,
                    ["@version"] = version,
                    ["@deleted"] = deleted,
                    ["@data"] = stored.ToString(Formatting.None)
                });
            return rowKey;
        }

        private static void Seed(SqliteConnection connection, JObject seed)
        {
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                Dictionary<string, string[]> keys = new Dictionary<string, string[]>();
                foreach (JProperty table in ((JObject)seed["Keys"]).Properties())
                {
                    keys[table.Name] = table.Value.Values<string>().ToArray();
                    Execute(connection, transaction, "INSERT INTO TableKeys (TableName, KeyColumns) VALUES (@tableName, @keyColumns)",
                        new Dictionary<string, object> { ["@tableName"] = table.Name, ["@keyColumns"] = string.Join(",", keys[table.Name]) });
                }

                foreach (JObject version in ((JArray)seed[VersionsTable]).Cast<JObject>())
                {
                    StoreRow(connection, transaction, VersionsTable, SharedOrganization, keys[VersionsTable], version, false);
                }

                foreach (JObject organization in ((JArray)seed["Organizations"]).Cast<JObject>())
                {
                    int organizationSys = (int)organization["OrganizationSys"];
                    Execute(connection, transaction,
                        "INSERT INTO Organizations (OrganizationSys, HealthCare, DefaultRollCallProfile) " +
                        "VALUES (@organizationSys, @healthCare, @defaultRollCallProfile)",
                        new Dictionary<string, object>
                        {
                            ["@organizationSys"] = organizationSys,
                            ["@healthCare"] = (bool?)organization["HealthCare"] ?? false,
                            ["@defaultRollCallProfile"] = (string)organization["DefaultRollCallProfile"]
                        });

                    foreach (JObject account in ((JArray)organization["Accounts"]).Cast<JObject>())
                    {
                        Execute(connection, transaction,
                            "INSERT INTO Accounts (UserSys, OrganizationSys, UserName, Password) VALUES (@userSys, @organizationSys, @userName, @password)",
                            new Dictionary<string, object>
                            {
                                ["@userSys"] = (int)account["UserSys"],
                                ["@organizationSys"] = organizationSys,
                                ["@userName"] = (string)account["UserName"],
                                ["@password"] = (string)account["Password"]
                            });
                    }

                    foreach (JProperty table in ((JObject)organization["Tables"]).Properties())
                    {
                        foreach (JObject row in ((JArray)table.Value).Cast<JObject>())
                        {
                            StoreRow(connection, transaction, table.Name, organizationSys, keys[table.Name], row, false);
                        }
                    }
                }
                transaction.Commit();
            }
        }

        private static object Scalar(SqliteConnection connection, string sql, SqliteTransaction transaction = null)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        private static void Execute(SqliteConnection connection, SqliteTransaction transaction, string sql, Dictionary<string, object> parameters = null)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in parameters)
                    {
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value ?? DBNull.Value);
                    }
                }
                command.ExecuteNonQuery();
            }
        }
    }
}

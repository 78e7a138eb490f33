using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    /// <summary>What the sync engine reads from and writes to the local database.</summary>
    public partial class DALocal
    {
        /// <summary>
        /// SyncRequired of a row that is being sent. A send turns 1 into 2 first and 2 into 0
        /// once the server has the rows, so a row changed again meanwhile (back to 1) stays
        /// flagged, and rows of a failed send are sent again next time.
        /// </summary>
        private const long SyncSending = 2;

        /// <summary>
        /// Columns that say what this device still has to send; they are never sent. GroupChanged
        /// also tells the roll call screens who was moved on "present": a received row leaves it,
        /// a send keeps it while the person holds a mark in the active roll call, and
        /// ClearUsersRollCallStatusQuery clears it.
        /// </summary>
        internal static readonly string[] SyncFlagColumns = { "SyncRequired", "GroupChanged", "LocationChanged" };

        private const string GroupChangedSent = "GroupChanged AND EXISTS (SELECT 1 FROM RollCallDetails d WHERE d.ContactSys = UsersStatuses.ContactSys " +
            "AND d.RollCallValue IS NOT NULL AND d.RollCallHeaderSys = " + ActiveRollCallHeaderSql + ")";

        private const string CreateSyncVersionsSql = "CREATE TABLE IF NOT EXISTS SyncVersions (TableName TEXT PRIMARY KEY, Version INTEGER NOT NULL)";

        internal static DATable GetTable(string name)
        {
            return Tables.First(t => t.Name == name);
        }

        private static bool IsFlagged(DATable table)
        {
            return table.Columns.Contains("SyncRequired");
        }

        /// <summary>Marks the flagged rows of the tables as being sent (see SyncSending).</summary>
        internal void MarkRowsSending(IEnumerable<DATable> tables)
        {
            using (var cn = OpenConnection())
            using (var tr = cn.BeginTransaction(deferred: false))
            {
                foreach (DATable table in tables.Where(IsFlagged))
                    RunSql(cn, tr, "UPDATE " + table.Name + " SET SyncRequired = @sending WHERE SyncRequired = 1", Value("sending", SyncSending));
                tr.Commit();
            }
        }

        /// <summary>The rows of the table that are being sent.</summary>
        internal List<JObject> ReadRowsSending(DATable table)
        {
            return ReadRows(table, "SyncRequired = @p0", SyncSending);
        }

        /// <summary>The rows of the table whose column holds one of the values.</summary>
        internal List<JObject> ReadRowsWhereIn(DATable table, string column, IList<object> values)
        {
            if (values.Count == 0)
                return new List<JObject>();
            Type type = table.Properties[Array.IndexOf(table.Columns, column)].PropertyType;
            object[] typed = values.Select(v => DataTableExtensions.ConvertValue(v, type)).ToArray();
            return ReadRows(table, column + " IN (" + string.Join(", ", typed.Select((v, i) => "@p" + i)) + ")", typed);
        }

        private List<JObject> ReadRows(DATable table, string where, params object[] values)
        {
            DataTable dt;
            using (var cn = OpenConnection())
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT " + string.Join(", ", table.Columns) + " FROM " + table.Name + " WHERE " + where;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, ToDbValue(values[i]));
                using (var reader = cmd.ExecuteReader())
                    dt = ReadTable(reader, table.RowType);
            }

            var rows = new List<JObject>();
            foreach (DataRow row in dt.Rows)
            {
                var json = new JObject();
                foreach (DataColumn column in dt.Columns)
                    json[column.ColumnName] = row[column] == DBNull.Value ? JValue.CreateNull() : JToken.FromObject(row[column]);
                rows.Add(json);
            }
            return rows;
        }

        /// <summary>Clears the flags of the rows that were being sent: the server has them now.</summary>
        internal void ClearRowsSent(IEnumerable<DATable> tables)
        {
            using (var cn = OpenConnection())
            using (var tr = cn.BeginTransaction(deferred: false))
            {
                foreach (DATable table in tables.Where(IsFlagged))
                {
                    string flags = string.Join(", ", SyncFlagColumns.Where(c => table.Columns.Contains(c)).Select(c => c + " = " + (c == "GroupChanged" ? GroupChangedSent : "0")));
                    RunSql(cn, tr, "UPDATE " + table.Name + " SET " + flags + " WHERE SyncRequired = @sending", Value("sending", SyncSending));
                }
                tr.Commit();
            }
        }

        /// <summary>The server version up to which the table was last received; 0 when never.</summary>
        internal long GetSyncVersion(DATable table)
        {
            using (var cn = OpenConnection())
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT Version FROM SyncVersions WHERE TableName = @name";
                cmd.Parameters.AddWithValue("@name", table.Name);
                object version = cmd.ExecuteScalar();
                return version == null ? 0 : Convert.ToInt64(version);
            }
        }

        /// <summary>
        /// Deletes the rows that came from the server, keeping those still to be sent, so that
        /// the table is received again from the start.
        /// </summary>
        internal void ClearServerRows(DATable table)
        {
            using (var cn = OpenConnection())
            using (var tr = cn.BeginTransaction(deferred: false))
            {
                RunSql(cn, tr, "DELETE FROM " + table.Name + (IsFlagged(table) ? " WHERE IFNULL(SyncRequired, 0) = 0" : ""), null);
                RunSql(cn, tr, "DELETE FROM SyncVersions WHERE TableName = @name", Value("name", table.Name));
                tr.Commit();
            }
        }

        /// <summary>
        /// Stores rows received from the server and removes the rows it deleted, in one
        /// transaction together with the version they were received up to. A row that has a
        /// change of this device still to be sent is left as it is.
        /// </summary>
        internal void StoreServerRows(DATable table, IEnumerable<JObject> rows, IEnumerable<JObject> deleted, long version)
        {
            bool flagged = IsFlagged(table);
            string notFlagged = flagged ? " AND IFNULL(SyncRequired, 0) = 0" : "";
            string keyWhere = string.Join(" AND ", table.Keys.Select(k => k + " = @" + k));

            using (var cn = OpenConnection())
            using (var tr = cn.BeginTransaction(deferred: false))
            {
                foreach (JObject row in rows)
                {
                    var values = new Dictionary<string, object>();
                    for (int i = 0; i < table.Columns.Length; i++)
                    {
                        string column = table.Columns[i];
                        if (SyncFlagColumns.Contains(column))
                            values[column] = 0L;
                        else if (row.TryGetValue(column, out JToken token))
                            values[column] = DbValue(token, table.Properties[i].PropertyType);
                    }

                    string sets = string.Join(", ", values.Keys.Where(c => !table.Keys.Contains(c) && c != "GroupChanged").Select(c => c + " = @" + c));
                    int updated = sets.Length == 0 ? 0 : RunSql(cn, tr, "UPDATE " + table.Name + " SET " + sets + " WHERE " + keyWhere + notFlagged, values);
                    if (updated == 0)
                    {
                        // Not there yet, or kept because it still has to be sent.
                        RunSql(cn, tr, InsertSql("INSERT OR IGNORE", table, values.Keys), values);
                    }
                }

                foreach (JObject row in deleted)
                {
                    var keys = new Dictionary<string, object>();
                    foreach (string key in table.Keys)
                        keys[key] = DbValue(row[key], table.Properties[Array.IndexOf(table.Columns, key)].PropertyType);
                    RunSql(cn, tr, "DELETE FROM " + table.Name + " WHERE " + keyWhere + notFlagged, keys);
                }

                RunSql(cn, tr, "INSERT OR REPLACE INTO SyncVersions (TableName, Version) VALUES (@name, @version)",
                    new Dictionary<string, object> { ["name"] = table.Name, ["version"] = version });
                tr.Commit();
            }
        }

        /// <summary>Replaces all rows of the table with the given ones.</summary>
        internal void ReplaceRows(DATable table, IEnumerable<JObject> rows)
        {
            using (var cn = OpenConnection())
            using (var tr = cn.BeginTransaction(deferred: false))
            {
                RunSql(cn, tr, "DELETE FROM " + table.Name, null);
                foreach (JObject row in rows)
                {
                    var values = new Dictionary<string, object>();
                    for (int i = 0; i < table.Columns.Length; i++)
                    {
                        if (row.TryGetValue(table.Columns[i], out JToken token))
                            values[table.Columns[i]] = DbValue(token, table.Properties[i].PropertyType);
                    }
                    RunSql(cn, tr, InsertSql("INSERT", table, values.Keys), values);
                }
                tr.Commit();
            }
        }

        /// <summary>A value received from the server in the form the column stores it.</summary>
        private static object DbValue(JToken token, Type type)
        {
            return ToDbValue(DataTableExtensions.ConvertValue((token as JValue)?.Value, type));
        }

        private static string InsertSql(string insert, DATable table, IEnumerable<string> columns)
        {
            return insert + " INTO " + table.Name + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", columns.Select(c => "@" + c)) + ")";
        }

        private static Dictionary<string, object> Value(string name, object value)
        {
            return new Dictionary<string, object> { [name] = value };
        }

        private static int RunSql(SqliteConnection cn, SqliteTransaction tr, string sql, Dictionary<string, object> values)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.Transaction = tr;
                cmd.CommandText = sql;
                foreach (var value in values ?? new Dictionary<string, object>())
                    cmd.Parameters.AddWithValue("@" + value.Key, value.Value ?? DBNull.Value);
                return cmd.ExecuteNonQuery();
            }
        }
    }
}

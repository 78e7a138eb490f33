using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;

namespace DAEIOBoard
{
    /// <summary>
    /// The local database: one SQLite file in DACommon.DataFolder. Every call opens its own
    /// connection, so the program may use it from several threads at once.
    /// The query builders return SQL text whose values are kept beside that exact string
    /// instance; LoadSQL and ExecuteNonQuery bind them as parameters when they run it.
    /// </summary>
    public partial class DALocal
    {
        /// <summary>The file name of the local database in the data folder.</summary>
        internal const string DBFileName = "EIOBoardOffline.db";

        /// <summary>How dates are stored: fixed width, so text order is time order.</summary>
        internal const string DateTimeStorageFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>The parameter values and row type of each built SQL string instance.</summary>
        private static readonly ConditionalWeakTable<string, BuiltQuery> builtQueries = new ConditionalWeakTable<string, BuiltQuery>();

        /// <summary>
        /// Every caller passes null: the database is always the file in DACommon.DataFolder,
        /// looked up again on every call.
        /// </summary>
        public DALocal(string connectionString)
        {
        }

        /// <summary>Raised while ExecuteDBUpgradeScript runs, with a percentage and a message.</summary>
        public event ProgressChangedEventHandler UpgradeDBProgressChanged;

        /// <summary>The full path of the local database file.</summary>
        internal string DBFilePath
        {
            get { return Path.Combine(DACommon.DataFolder, DBFileName); }
        }

        private string GetConnectionString(SqliteOpenMode mode)
        {
            return new SqliteConnectionStringBuilder
            {
                DataSource = DBFilePath,
                Mode = mode,
                DefaultTimeout = 60
            }.ToString();
        }

        private SqliteConnection OpenConnection(SqliteOpenMode mode = SqliteOpenMode.ReadWrite)
        {
            var cn = new SqliteConnection(GetConnectionString(mode));
            cn.Open();
            return cn;
        }

        #region Local database files

        /// <summary>Creates the database file when it is missing. Returns true when it made a new file.</summary>
        public bool CreateDBFiles()
        {
            if (File.Exists(DBFilePath))
                return false;

            Directory.CreateDirectory(DACommon.DataFolder);
            using (var cn = OpenConnection(SqliteOpenMode.ReadWriteCreate))
            {
                // Write-ahead logging lets readers go on while another connection writes.
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA journal_mode=WAL";
                    cmd.ExecuteNonQuery();
                }
            }
            return true;
        }

        /// <summary>Deletes the database file and its journal files.</summary>
        public void RemoveDBFiles()
        {
            // Pooled connections keep the file open.
            SqliteConnection.ClearAllPools();
            foreach (string suffix in new[] { "", "-wal", "-shm", "-journal" })
            {
                string path = DBFilePath + suffix;
                if (File.Exists(path))
                    File.Delete(path);
            }
        }

        /// <summary>Opens the existing database and runs a trivial query; throws when that fails.</summary>
        public void TestConnection()
        {
            using (var cn = OpenConnection(SqliteOpenMode.ReadWrite))
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = "SELECT 1";
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates every missing table. On existing files (isNewDBFiles false) it also adds the
        /// columns that a table lacks, keeping the rows, and has the next sync receive that table
        /// again from the start. Finally the fixed roll call marks and relay inputs are
        /// stored. Progress is reported through UpgradeDBProgressChanged.
        /// </summary>
        public void ExecuteDBUpgradeScript(bool isNewDBFiles)
        {
            int steps = Tables.Length + 1;
            OnUpgradeDBProgressChanged(0, "Upgrading the local database");

            using (var cn = OpenConnection(SqliteOpenMode.ReadWriteCreate))
            using (var tr = cn.BeginTransaction())
            {
                // The server version each table was last received up to (see GetSyncVersion).
                RunSql(cn, tr, CreateSyncVersionsSql, null);
                for (int i = 0; i < Tables.Length; i++)
                {
                    DATable table = Tables[i];
                    RunSql(cn, tr, CreateTableSql(table), null);

                    if (!isNewDBFiles)
                    {
                        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        using (var cmd = cn.CreateCommand())
                        {
                            cmd.Transaction = tr;
                            cmd.CommandText = "PRAGMA table_info(" + table.Name + ")";
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                    existing.Add(reader.GetString(1));
                            }
                        }

                        bool columnsAdded = false;
                        for (int c = 0; c < table.Columns.Length; c++)
                        {
                            if (!existing.Contains(table.Columns[c]))
                            {
                                RunSql(cn, tr, "ALTER TABLE " + table.Name + " ADD COLUMN " + table.Columns[c] + " " +
                                    DATable.SqlType(table.Properties[c].PropertyType), null);
                                columnsAdded = true;
                            }
                        }

                        // The rows received before lack the new columns, so the next sync
                        // receives this table again from the start.
                        if (columnsAdded)
                            RunSql(cn, tr, "DELETE FROM SyncVersions WHERE TableName = @name", Value("name", table.Name));
                    }

                    OnUpgradeDBProgressChanged((i + 1) * 100 / steps, "Upgrading table " + table.Name);
                }

                // The possible roll call marks.
                foreach (var mark in new Dictionary<string, object> { ["Present"] = 1, ["Not Present"] = 0, ["Unknown"] = null })
                    RunSql(cn, tr, "INSERT OR IGNORE INTO RollCallStatuses (RollCallValue, RollCallStatusName) VALUES (@value, @name)",
                        new Dictionary<string, object> { ["value"] = mark.Value, ["name"] = mark.Key });

                // The relay inputs the Actions page offers; input N is read from the module's relay{N}State.
                for (int n = 1; n <= 4; n++)
                    RunSql(cn, tr, "INSERT OR IGNORE INTO Inputs (Sys, Name) VALUES (@sys, @name)",
                        new Dictionary<string, object> { ["sys"] = n, ["name"] = "Input " + n });

                tr.Commit();
            }

            OnUpgradeDBProgressChanged(100, "Local database upgraded");
        }

        private void OnUpgradeDBProgressChanged(int percent, string message)
        {
            UpgradeDBProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percent, message));
        }

        #endregion

        #region Running SQL

        /// <summary>Runs one statement (or several in one text), inside a transaction when useTransaction is set.</summary>
        public void ExecuteNonQuery(string sql, bool useTransaction = false)
        {
            ExecuteNonQuery(new List<string>() { sql }, useTransaction);
        }

        /// <summary>
        /// Runs the statements in order on one connection. With useTransaction they run in one
        /// transaction: either all of them are stored or, when one fails, none.
        /// </summary>
        public void ExecuteNonQuery(List<string> sqls, bool useTransaction)
        {
            if (sqls == null || sqls.Count == 0)
                return;

            using (var cn = OpenConnection())
            {
                SqliteTransaction tr = useTransaction ? cn.BeginTransaction(deferred: false) : null;
                try
                {
                    foreach (string sql in sqls)
                    {
                        if (!string.IsNullOrWhiteSpace(sql))
                        {
                            using (var cmd = CreateCommand(cn, tr, sql, GetBuiltQuery(sql)))
                                cmd.ExecuteNonQuery();
                        }
                    }
                    tr?.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
        }

        /// <summary>Reads the rows of a select query as T.</summary>
        public DAQueryResult<T> LoadSQL<T>(string sql) where T : new()
        {
            DataSet ds = LoadDataSet(new List<string>() { sql }, false, typeof(T));
            return new DAQueryResult<T>(ds, ds.Tables[0].ToList<T>());
        }

        /// <summary>Reads the rows of a query made by a Get...Query builder, typed by that builder.</summary>
        public DAQueryResult<T> LoadSQL<T>(DAQuery<T> query) where T : new()
        {
            return LoadSQL<T>(query?.Sql);
        }

        /// <summary>
        /// Runs the select queries on one connection and returns one table per query, in the
        /// queries' order. With useTransaction all of them read the same state of the database.
        /// </summary>
        public DataSet LoadSQL(List<string> queries, bool useTransaction)
        {
            return LoadDataSet(queries, useTransaction, null);
        }

        private DataSet LoadDataSet(List<string> queries, bool useTransaction, Type rowType)
        {
            var ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            using (var cn = OpenConnection())
            {
                SqliteTransaction tr = useTransaction ? cn.BeginTransaction(deferred: true) : null;
                try
                {
                    foreach (string sql in queries)
                    {
                        BuiltQuery built = GetBuiltQuery(sql);
                        using (var cmd = CreateCommand(cn, tr, sql, built))
                        using (var reader = cmd.ExecuteReader())
                        {
                            ds.Tables.Add(ReadTable(reader, rowType ?? built?.RowType));
                        }
                    }
                    tr?.Commit();
                }
                finally
                {
                    tr?.Dispose();
                }
            }
            return ds;
        }

        /// <summary>
        /// Reads all rows into a table. A column that matches a property of the row type gets
        /// that property's type; any other column gets the type its table column declares, or
        /// else the type of its first value.
        /// </summary>
        private static DataTable ReadTable(SqliteDataReader reader, Type rowType)
        {
            var dt = new DataTable(rowType?.Name ?? "Table");
            dt.Locale = CultureInfo.InvariantCulture;
            var props = rowType != null ? DataTableExtensions.GetWritableProperties(rowType) : null;

            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }

            var types = new Type[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                Type type = null;
                if (props != null && props.TryGetValue(name, out var p))
                {
                    type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    if (type.IsEnum)
                        type = typeof(int);
                    else if (type != typeof(string) && !type.IsPrimitive && type != typeof(DateTime) && type != typeof(Guid) && type != typeof(decimal))
                        type = typeof(string);
                }
                if (type == null)
                    type = TypeOfDeclared(reader.GetDataTypeName(i));
                if (type == null)
                {
                    object first = rows.Select(r => r[i]).FirstOrDefault(v => v != null && v != DBNull.Value);
                    type = first?.GetType() ?? typeof(string);
                }
                types[i] = type;
                dt.Columns.Add(name, type);
            }

            dt.BeginLoadData();
            foreach (object[] values in rows)
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = values[i] == null || values[i] == DBNull.Value ? DBNull.Value : DataTableExtensions.ConvertValue(values[i], types[i]);
                dt.Rows.Add(values);
            }
            dt.EndLoadData();
            dt.AcceptChanges();
            return dt;
        }

        private static Type TypeOfDeclared(string declared)
        {
            switch ((declared ?? string.Empty).ToUpperInvariant())
            {
                case "BOOLEAN":
                    return typeof(bool);
                case "INTEGER":
                    return typeof(long);
                case "REAL":
                    return typeof(double);
                case "DATETIME":
                    return typeof(DateTime);
                case "TEXT":
                    return typeof(string);
                default:
                    return null;
            }
        }

        private static SqliteCommand CreateCommand(SqliteConnection cn, SqliteTransaction tr, string sql, BuiltQuery built)
        {
            var cmd = cn.CreateCommand();
            cmd.Transaction = tr;
            cmd.CommandText = sql;
            if (built != null)
            {
                foreach (var p in built.Parameters)
                    cmd.Parameters.AddWithValue(p.Key, ToDbValue(p.Value));
            }
            return cmd;
        }

        /// <summary>The form a value is stored in: Guids and dates as text, enums as numbers.</summary>
        internal static object ToDbValue(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Guid g:
                    return g.ToString("D");
                case DateTime d:
                    return d.ToString(DateTimeStorageFormat, CultureInfo.InvariantCulture);
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case bool b:
                    return b ? 1L : 0L;
                case string or int or long or double or byte[]:
                    return value;
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        #endregion

        #region Built queries

        private sealed class BuiltQuery
        {
            public Type RowType;
            public readonly List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();
        }

        private static BuiltQuery GetBuiltQuery(string sql)
        {
            if (sql != null && builtQueries.TryGetValue(sql, out BuiltQuery built))
                return built;
            return null;
        }

        /// <summary>
        /// Collects the SQL text and its values. Each value becomes a parameter; only its name
        /// goes into the text.
        /// </summary>
        internal sealed class SqlText
        {
            private readonly System.Text.StringBuilder sb = new System.Text.StringBuilder();
            internal readonly List<KeyValuePair<string, object>> Parameters = new List<KeyValuePair<string, object>>();

            public SqlText Append(string text)
            {
                sb.Append(text);
                return this;
            }

            /// <summary>Adds a value and returns its parameter name.</summary>
            public string Param(object value)
            {
                string name = "@p" + Parameters.Count.ToString(CultureInfo.InvariantCulture);
                Parameters.Add(new KeyValuePair<string, object>(name, value));
                return name;
            }

            /// <summary>Adds the values and returns their parameter names joined by commas.</summary>
            public string Params<TValue>(IEnumerable<TValue> values)
            {
                return string.Join(", ", values.Select(v => Param(v)));
            }

            public override string ToString()
            {
                return sb.ToString();
            }
        }

        /// <summary>
        /// Makes a fresh string instance of the text and keeps its values beside that instance,
        /// so the values reach LoadSQL or ExecuteNonQuery even through a List of strings.
        /// </summary>
        internal static string Register(SqlText text, Type rowType)
        {
            string sql = new string(text.ToString().AsSpan());
            var built = new BuiltQuery { RowType = rowType };
            built.Parameters.AddRange(text.Parameters);
            builtQueries.AddOrUpdate(sql, built);
            return sql;
        }

        internal static DAQuery<T> RegisterQuery<T>(SqlText text)
        {
            return new DAQuery<T>(Register(text, typeof(T)));
        }

        #endregion
    }
}

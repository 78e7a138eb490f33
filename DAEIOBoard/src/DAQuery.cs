using System.Collections.Generic;
using System.Data;

namespace DAEIOBoard
{
    /// <summary>
    /// A select query built by one of DALocal's Get...Query builders. It carries the row type, so
    /// DALocal.LoadSQL can return typed rows, and converts to the SQL text wherever a string is
    /// expected. The values of the query travel with that text instance (see DALocal).
    /// </summary>
    public sealed class DAQuery<TRow>
    {
        internal DAQuery(string sql)
        {
            Sql = sql;
        }

        /// <summary>The SQL text; its parameter values are bound when DALocal runs it.</summary>
        public string Sql { get; }

        public static implicit operator string(DAQuery<TRow> query)
        {
            return query?.Sql;
        }
    }

    /// <summary>
    /// The rows read by DALocal.LoadSQL. It is the list of typed rows and also keeps the table
    /// they were read from, reachable through Tables or by converting the result to a DataSet.
    /// </summary>
    public class DAQueryResult<T> : List<T>
    {
        internal DAQueryResult(DataSet dataSet, IEnumerable<T> rows) : base(rows)
        {
            DataSet = dataSet;
        }

        /// <summary>The rows as read, in one table.</summary>
        public DataSet DataSet { get; }

        public DataTableCollection Tables
        {
            get { return DataSet?.Tables; }
        }

        public static implicit operator DataSet(DAQueryResult<T> result)
        {
            return result?.DataSet;
        }
    }
}

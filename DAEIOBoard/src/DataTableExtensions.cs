/*
 * Turns the rows of a DataTable into objects of a class with a parameterless constructor. ToList
 * pairs column positions with property setters once per table, using the per-type cache from
 * GetWritableProperties, then builds one object per row and sets the mapped properties from the
 * cell values after ConvertValue adapts them. ConvertValue tries its rules in a fixed order, so
 * exact type matches, enums, Guids, booleans, dates and strings are handled before the general
 * Convert.ChangeType path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace DAEIOBoard
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// Keyed by row type; each entry is built once on first use and then reused by every later
        /// ToList for that type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>> writableProperties =
            new ConcurrentDictionary<Type, Dictionary<string, PropertyInfo>>();

        /// <summary>
        /// Makes one T per row. Each column fills the settable property of the same name (case is
        /// ignored); columns without such a property are skipped, and DBNull leaves the
        /// property's default. Safe to call from several threads on the same table.
        /// </summary>
        public static List<T> ToList<T>(this DataTable dt) where T : new()
        {
            var list = new List<T>();
            if (dt == null)
                return list;

            Dictionary<string, PropertyInfo> props = GetWritableProperties(typeof(T));
            // Pairs each column index with its property once, so the per-row loop does no name
            // lookups; a column with no matching property gets no entry.
            var map = new List<KeyValuePair<int, PropertyInfo>>();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (props.TryGetValue(dt.Columns[i].ColumnName, out PropertyInfo p))
                    map.Add(new KeyValuePair<int, PropertyInfo>(i, p));
            }

            foreach (DataRow row in dt.Rows)
            {
                // Reading a cell of a deleted row throws, so such rows are left out of the result.
                if (row.RowState == DataRowState.Deleted)
                    continue;

                var item = new T();
                foreach (var m in map)
                {
                    object value = row[m.Key];
                    if (value == null || value == DBNull.Value)
                        continue;
                    m.Value.SetValue(item, ConvertValue(value, m.Value.PropertyType));
                }
                list.Add(item);
            }

            return list;
        }

        internal static Dictionary<string, PropertyInfo> GetWritableProperties(Type type)
        {
            // Only public instance properties with a public setter and no index parameters
            // qualify; when two names differ only in case, the first one reflection returns is
            // kept.
            return writableProperties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Converts a value read from the database (long, double, text or blob) to the given type.
        /// Null and DBNull give null for reference and nullable types and the default otherwise.
        /// </summary>
        internal static object ConvertValue(object value, Type target)
        {
            Type type = Nullable.GetUnderlyingType(target) ?? target;

            if (value == null || value == DBNull.Value)
                return type == target && type.IsValueType ? Activator.CreateInstance(type) : null;

            if (type.IsInstanceOfType(value))
                return value;

            // Enums come before the IConvertible branch, because Convert.ChangeType cannot turn a
            // number into an enum type; text is parsed by member name, ignoring case.
            if (type.IsEnum)
            {
                if (value is string name)
                    return Enum.Parse(type, name, true);
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (type == typeof(Guid))
            {
                if (value is byte[] bytes)
                    return new Guid(bytes);
                return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            if (type == typeof(bool))
            {
                if (value is string text)
                {
                    if (bool.TryParse(text, out bool b))
                        return b;
                    // Text that is neither true nor false is read as a number, so "1" gives true
                    // and "0" gives false; other text throws.
                    return Convert.ToInt64(text, CultureInfo.InvariantCulture) != 0;
                }
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }

            if (type == typeof(DateTime))
            {
                if (value is string text)
                    return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }

            if (type == typeof(string))
            {
                // Dates become text in DALocal.DateTimeStorageFormat, not in Convert.ToString's
                // general form.
                if (value is DateTime dt)
                    return dt.ToString(DALocal.DateTimeStorageFormat, CultureInfo.InvariantCulture);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            // Numeric narrowing and widening land here, such as a long 5 read into an int
            // property; a value outside the target's range throws OverflowException.
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            // Types read from text, such as HelperLibrary.PVersion.
            ConstructorInfo ctor = type.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { Convert.ToString(value, CultureInfo.InvariantCulture) });

            // Reached only when no earlier rule applied and the type has no constructor taking a
            // string.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

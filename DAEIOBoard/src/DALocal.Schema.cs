using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DAEIOBoard.BasicData;

namespace DAEIOBoard
{
    /// <summary>A table of the local database: the row type it holds, its key and its columns.</summary>
    internal sealed class DATable
    {
        public DATable(Type rowType, string name, string[] keys, params string[] columns)
        {
            RowType = rowType;
            Name = name;
            Keys = keys;
            Columns = columns;
            Properties = columns.Select(c => rowType.GetProperty(c)).ToArray();
        }

        public Type RowType { get; }

        public string Name { get; }

        /// <summary>The key columns; an INTEGER single key is made by the database when inserted without it.</summary>
        public string[] Keys { get; }

        public string[] Columns { get; }

        public PropertyInfo[] Properties { get; }

        /// <summary>The column list with each column prefixed by alias, for example "u.ContactSys, u.UserSys".</summary>
        public string SelectList(string alias)
        {
            return string.Join(", ", Columns.Select(c => alias + "." + c));
        }

        /// <summary>The SQLite type declared for a column, from its property type.</summary>
        public static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
                return "BOOLEAN";
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type.IsEnum)
                return "INTEGER";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "REAL";
            if (type == typeof(DateTime))
                return "DATETIME";
            return "TEXT";
        }
    }

    public partial class DALocal
    {
        /// <summary>
        /// One table per row type. The sync engine fills the lookup and user tables from the
        /// server; roll call headers, details, filters, profiles and profile filters are also
        /// written here and carry SyncRequired until the sync engine has sent them.
        /// </summary>
        internal static readonly DATable[] Tables = new[]
        {
            new DATable(typeof(BDUsersStatuses), "UsersStatuses", new[] { "ContactSys" },
                "ContactSys", "UserSys", "UserID", "UserPin", "UserActive", "FirstName", "LastName", "Ext",
                "StatusSys", "StatusTypeSys", "Status", "ColorCode", "LocationSys", "LocationName",
                "OrganizationLocationSys", "OrganizationLocationName", "GroupSysList", "GroupList", "UserTypeSys",
                "DateUpdated", "DateReturning", "EmailAddress", "Phone", "Cell", "Comment", "ContactPictureLocation",
                "GroupChanged", "LocationChanged", "SyncRequired"),
            new DATable(typeof(BDRollCallHeaders), "RollCallHeaders", new[] { "RollCallHeaderSys" },
                "RollCallHeaderSys", "OrganizationSys", "RollCallNumber", "CurrentValue", "ShowGuests", "SortOrderMode",
                "Completed", "StartDate", "EndDate", "DateCreated", "CreatedByUserSys", "DateUpdated", "UpdatedByUserSys",
                "SyncRequired", "FilterSettingsChanged", "DeviceName", "RollCallViewSys", "ChangeToGroupSys"),
            new DATable(typeof(BDRollCallDetails), "RollCallDetails", new[] { "RollCallDetailSys" },
                "RollCallDetailSys", "RollCallHeaderSys", "ContactSys", "CurrentValue", "DisplayOrder", "RollCallValue",
                "Timestamp", "DateCreated", "DateUpdated", "SyncRequired", "UpdateTimestampAndAttendance",
                "UpdateUserLastArrivalDate"),
            new DATable(typeof(BDRollCallFilters), "RollCallFilters", new[] { "RollCallFilterSys" },
                "RollCallFilterSys", "RollCallHeaderSys", "RollCallFilterType", "EntitySys", "SyncRequired"),
            new DATable(typeof(BDRollCallViews), "RollCallViews", new[] { "RollCallViewSys" },
                "RollCallViewSys", "OrganizationSys", "RollCallViewName", "MaxNumOfColumns", "AllowChangeGroupSys",
                "FilterGroupSys", "SortOrderMode", "FontSize", "FontColor", "UserTypeBitLegendMode", "CurrentValue",
                "DateCreated", "CreatedByUserSys", "DateUpdated", "UpdatedByUserSys", "SyncRequired"),
            new DATable(typeof(BDRollCallViewFilters), "RollCallViewFilters", new[] { "RollCallViewFilterSys" },
                "RollCallViewFilterSys", "RollCallViewSys", "RollCallFilterType", "EntitySys", "SyncRequired"),
            new DATable(typeof(BDRollCallStatuses), "RollCallStatuses", new[] { "RollCallStatusName" },
                "RollCallValue", "RollCallStatusName"),
            new DATable(typeof(BDGroup), "Groups", new[] { "GroupSys" },
                "GroupSys", "Name"),
            new DATable(typeof(BDLocation), "Locations", new[] { "LocationSys" },
                "LocationSys", "LocationName"),
            new DATable(typeof(BDStatus), "Statuses", new[] { "StatusSys" },
                "StatusSys", "Status", "StatusTypeSys", "ColorCode", "Visible"),
            new DATable(typeof(BDStatusTypes), "StatusTypes", new[] { "StatusTypeSys" },
                "StatusTypeSys", "StatusTypeName", "Visible"),
            new DATable(typeof(BDUserTypes), "UserTypes", new[] { "UserTypeSys" },
                "UserTypeSys", "UserTypeName", "UserTypeBitLegendMode", "HealthCare", "Guest"),
            new DATable(typeof(BDCustomColumns), "CustomColumns", new[] { "CustomColumnSys" },
                "CustomColumnSys", "IsSystem", "MappedColumn", "SettingValueType", "DataTypeFormatSys", "PhoneNumberFormat"),
            new DATable(typeof(BDDataTypeFormats), "DataTypeFormats", new[] { "DataTypeFormatSys" },
                "DataTypeFormatSys", "StringDataFormat"),
            new DATable(typeof(BDDevices), "Devices", new[] { "DeviceSys" },
                "DeviceSys", "DeviceName", "IPAddress", "Port"),
            new DATable(typeof(BDInput), "Inputs", new[] { "Sys" },
                "Sys", "Name"),
            new DATable(typeof(BDVersions), "Versions", new[] { "InterfaceSys" },
                "InterfaceSys", "Name", "RecommendedVersion", "VersionString", "HttpURL", "FTPUpdateFileName"),
        };

        internal static DATable GetTable(Type rowType)
        {
            return Tables.FirstOrDefault(t => t.RowType == rowType)
                ?? throw new ArgumentException("No local table holds " + rowType.Name + ".");
        }

        /// <summary>
        /// The statement that creates a table: the columns with their declared types and the key.
        /// A single INTEGER key becomes the rowid, so the database makes it when a row is
        /// inserted without one.
        /// </summary>
        private static string CreateTableSql(DATable table)
        {
            var cols = new List<string>();
            for (int i = 0; i < table.Columns.Length; i++)
            {
                cols.Add(table.Columns[i] + " " + DATable.SqlType(table.Properties[i].PropertyType));
            }
            cols.Add("PRIMARY KEY (" + string.Join(", ", table.Keys) + ")");
            return "CREATE TABLE IF NOT EXISTS " + table.Name + " (" + string.Join(", ", cols) + ")";
        }
    }
}

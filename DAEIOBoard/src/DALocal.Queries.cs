using System;
using System.Collections.Generic;
using System.Linq;
using DAEIOBoard.BasicData;
using GlobalLibrary;

namespace DAEIOBoard
{
    public partial class DALocal
    {
        /// <summary>The newest roll call that is neither deleted nor completed.</summary>
        private const string ActiveRollCallHeaderSql =
            "(SELECT ah.RollCallHeaderSys FROM RollCallHeaders ah WHERE ah.CurrentValue = 1 AND ah.Completed = 0 ORDER BY ah.DateCreated DESC LIMIT 1)";

        #region Helpers

        /// <summary>Adds "column = value" when the value is given.</summary>
        private static void Equal(List<string> where, SqlText sql, string column, object value)
        {
            if (value != null)
                where.Add(column + " = " + sql.Param(value));
        }

        /// <summary>Adds "column IN (values)" when the list has items; an empty list means no restriction.</summary>
        private static void In(List<string> where, SqlText sql, string column, List<int> values)
        {
            if (values != null && values.Count > 0)
                where.Add(column + " IN (" + sql.Params(values) + ")");
        }

        private static string Where(List<string> where)
        {
            return where.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", where);
        }

        /// <summary>
        /// Turns a column list of the alias's table, such as "LastName, FirstName" or
        /// "DateCreated DESC", into an ORDER BY clause; text sorts without regard to case.
        /// </summary>
        private static string OrderBy(string orderBy, string alias)
        {
            if (string.IsNullOrWhiteSpace(orderBy))
                return string.Empty;

            var terms = new List<string>();
            foreach (string piece in orderBy.Split(','))
            {
                string[] words = piece.Trim().Split(' ');
                terms.Add(alias + "." + words[0] + " COLLATE NOCASE" + (words.Length > 1 ? " " + words[1] : string.Empty));
            }
            return " ORDER BY " + string.Join(", ", terms);
        }

        /// <summary>Reads every column of the row type's table, filtered and sorted as given.</summary>
        private static DAQuery<T> Select<T>(SqlText sql, List<string> where, string orderBy)
        {
            DATable table = GetTable(typeof(T));
            sql.Append("SELECT " + table.SelectList("t") + " FROM " + table.Name + " t" + Where(where) + orderBy);
            return RegisterQuery<T>(sql);
        }

        /// <summary>
        /// An insert of the row that updates the stored row with the same key instead when there is
        /// one. The columns named in keepOnUpdate keep their stored values on update.
        /// </summary>
        internal static string UpsertQuery(object row, params string[] keepOnUpdate)
        {
            DATable table = GetTable(row.GetType());
            var sql = new SqlText();
            var values = table.Properties.Select(p => sql.Param(p.GetValue(row))).ToList();
            var updates = table.Columns.Where(c => !table.Keys.Contains(c) && !keepOnUpdate.Contains(c)).Select(c => c + " = excluded." + c).ToList();
            sql.Append("INSERT INTO " + table.Name + " (" + string.Join(", ", table.Columns) + ") VALUES (" + string.Join(", ", values) + ")" +
                " ON CONFLICT (" + string.Join(", ", table.Keys) + ") DO " + (updates.Count == 0 ? "NOTHING" : "UPDATE SET " + string.Join(", ", updates)));
            return Register(sql, null);
        }

        private static string Statement(SqlText sql, string text)
        {
            sql.Append(text);
            return Register(sql, null);
        }

        #endregion

        #region Users and their statuses

        /// <summary>
        /// The people with their statuses. Every given restriction applies; an empty list means
        /// no restriction on that field.
        /// With rollCallHeaderSys only the people of that roll call are returned, with their mark
        /// in it; otherwise RollCallValue is the mark in the newest active roll call (null when
        /// the person is not in it). The mark is also returned as 1, 0 or null in the
        /// RollCallStatus column, which the roll call mini view reads as "1" and "0".
        /// userFirstLastName is split on spaces and commas, and every piece must appear, without
        /// regard to case, in the first or the last name. userExtension must appear in Ext as
        /// typed. userTypeBitLegendMode keeps the user types whose legend bits all lie inside it
        /// (0 keeps all). sortOrderMode is a column list such as "LastName, FirstName"; the Name
        /// column gives the full name in that order.
        /// mode, status, noTypeModes, rollCallHeadActive, statusSortOrderModes,
        /// outStatusSortOrderModes, rollCallProfileSys and callForwardEnabled are server options
        /// that every caller leaves null; the local store has no data for them.
        /// </summary>
        public DAQuery<BDUsersStatuses> GetUsersStatusesQuery(
            int? userLocationSys = null,
            string userFirstLastName = null,
            string userExtension = null,
            List<int> userLocationSyss = null,
            List<int> statusSyss = null,
            List<int> statusTypeSyss = null,
            int? mode = null,
            int? status = null,
            int? noTypeModes = null,
            bool? rollCallHeadActive = null,
            int? statusSortOrderModes = null,
            int? outStatusSortOrderModes = null,
            Guid? rollCallProfileSys = null,
            List<int> userTypeSyss = null,
            string sortOrderMode = null,
            Guid? rollCallHeaderSys = null,
            int? userTypeBitLegendMode = null,
            List<int> organizationLocationSyss = null,
            bool? callForwardEnabled = null,
            int? contactSys = null,
            string userID = null,
            string userPin = null,
            List<int> userActive = null)
        {
            DATable table = GetTable(typeof(BDUsersStatuses));
            var sql = new SqlText();
            var where = new List<string>();

            string join;
            if (rollCallHeaderSys.HasValue)
                join = " INNER JOIN RollCallDetails d ON d.ContactSys = u.ContactSys AND d.RollCallHeaderSys = " + sql.Param(rollCallHeaderSys.Value);
            else
                join = " LEFT JOIN RollCallDetails d ON d.ContactSys = u.ContactSys AND d.CurrentValue = 1 AND d.RollCallHeaderSys = " + ActiveRollCallHeaderSql;

            Equal(where, sql, "u.LocationSys", userLocationSys);
            if (!string.IsNullOrWhiteSpace(userFirstLastName))
            {
                foreach (string piece in userFirstLastName.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string p = sql.Param("%" + piece.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
                    where.Add("(u.FirstName LIKE " + p + " ESCAPE '\\' OR u.LastName LIKE " + p + " ESCAPE '\\')");
                }
            }
            if (!string.IsNullOrEmpty(userExtension))
                where.Add("instr(u.Ext, " + sql.Param(userExtension) + ") > 0");
            In(where, sql, "u.LocationSys", userLocationSyss);
            In(where, sql, "u.StatusSys", statusSyss);
            In(where, sql, "u.StatusTypeSys", statusTypeSyss);
            In(where, sql, "u.UserTypeSys", userTypeSyss);
            if (userTypeBitLegendMode.HasValue && userTypeBitLegendMode.Value != 0)
            {
                string m = sql.Param(userTypeBitLegendMode.Value);
                where.Add("EXISTS (SELECT 1 FROM UserTypes ut WHERE ut.UserTypeSys = u.UserTypeSys AND (ut.UserTypeBitLegendMode & " + m + ") = ut.UserTypeBitLegendMode)");
            }
            In(where, sql, "u.OrganizationLocationSys", organizationLocationSyss);
            Equal(where, sql, "u.ContactSys", contactSys);
            Equal(where, sql, "u.UserID", userID);
            Equal(where, sql, "u.UserPin", userPin);
            In(where, sql, "u.UserActive", userActive);

            bool firstNameFirst = sortOrderMode != null && sortOrderMode.TrimStart().StartsWith("FirstName", StringComparison.OrdinalIgnoreCase);
            string name = firstNameFirst
                ? "TRIM(IFNULL(u.FirstName, '') || ' ' || IFNULL(u.LastName, ''))"
                : "CASE WHEN IFNULL(u.FirstName, '') = '' THEN IFNULL(u.LastName, '') WHEN IFNULL(u.LastName, '') = '' THEN u.FirstName ELSE u.LastName || ', ' || u.FirstName END";

            sql.Append("SELECT " + table.SelectList("u") + ", d.RollCallValue AS RollCallValue, CAST(d.RollCallValue AS INTEGER) AS RollCallStatus, " + name + " AS Name" +
                " FROM UsersStatuses u" + join + Where(where) + OrderBy(sortOrderMode, "u"));
            return RegisterQuery<BDUsersStatuses>(sql);
        }

        /// <summary>
        /// Moves the user to the group (it becomes their only group). groupChanged marks the move
        /// for the sync engine to send; syncRequired flags the row.
        /// </summary>
        public string UpdateUserGroupQuery(int contactSys, int groupSys, bool groupChanged, bool syncRequired)
        {
            var sql = new SqlText();
            string g = sql.Param(groupSys);
            return Statement(sql, "UPDATE UsersStatuses SET GroupSysList = CAST(" + g + " AS TEXT), " +
                "GroupList = (SELECT Name FROM Groups WHERE GroupSys = " + g + "), " +
                "GroupChanged = " + sql.Param(groupChanged) + ", " +
                "SyncRequired = CASE WHEN " + sql.Param(syncRequired) + " = 1 THEN 1 ELSE SyncRequired END, " +
                "DateUpdated = " + sql.Param(DateTime.Now) +
                " WHERE ContactSys = " + sql.Param(contactSys));
        }

        /// <summary>
        /// Sets the user's status location. locationChanged marks the change for the sync engine
        /// to send; syncRequired flags the row.
        /// </summary>
        public string UpdateUserLocationQuery(int contactSys, int locationSys, bool locationChanged, bool syncRequired)
        {
            var sql = new SqlText();
            string l = sql.Param(locationSys);
            return Statement(sql, "UPDATE UsersStatuses SET LocationSys = " + l + ", " +
                "LocationName = (SELECT LocationName FROM Locations WHERE LocationSys = " + l + "), " +
                "LocationChanged = " + sql.Param(locationChanged) + ", " +
                "SyncRequired = CASE WHEN " + sql.Param(syncRequired) + " = 1 THEN 1 ELSE SyncRequired END, " +
                "DateUpdated = " + sql.Param(DateTime.Now) +
                " WHERE ContactSys = " + sql.Param(contactSys));
        }

        #endregion

        #region Roll call headers

        /// <summary>
        /// Roll call headers. currentValue true leaves deleted roll calls out; the other
        /// arguments restrict on their column when given.
        /// </summary>
        public DAQuery<BDRollCallHeaders> GetRollCallHeadersQuery(Guid? rollCallHeaderSys = null, int? organizationSys = null, int? rollCallNumber = null,
            bool? completed = null, string deviceName = null, Guid? rollCallViewSys = null, bool? currentValue = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.RollCallHeaderSys", rollCallHeaderSys);
            Equal(where, sql, "t.OrganizationSys", organizationSys);
            Equal(where, sql, "t.RollCallNumber", rollCallNumber);
            Equal(where, sql, "t.Completed", completed);
            Equal(where, sql, "t.DeviceName", deviceName);
            Equal(where, sql, "t.RollCallViewSys", rollCallViewSys);
            Equal(where, sql, "t.CurrentValue", currentValue);
            return Select<BDRollCallHeaders>(sql, where, " ORDER BY t.DateCreated DESC");
        }

        /// <summary>
        /// The active roll calls: not deleted and, unless completed says otherwise, not completed.
        /// checkDateStarted leaves out roll calls whose start date lies in the future (not started
        /// ones are kept). top limits the number of rows; orderBy is a column list such as
        /// "DateCreated DESC". The other arguments restrict on their column when given.
        /// </summary>
        public DAQuery<BDRollCallHeaders> GetLastActiveRollCallHeadersQuery(int? organizationSys = null, int? rollCallNumber = null, Guid? rollCallHeaderSys = null,
            Guid? rollCallViewSys = null, string deviceName = null, bool? completed = null, bool? checkDateStarted = null, int? createdByUserSys = null,
            int? updatedByUserSys = null, int? changeToGroupSys = null, bool? filterSettingsChanged = null, int? top = null, string orderBy = null)
        {
            var sql = new SqlText();
            var where = new List<string>() { "t.CurrentValue = 1" };
            Equal(where, sql, "t.Completed", completed ?? false);
            if (checkDateStarted == true)
                where.Add("(t.StartDate IS NULL OR t.StartDate <= " + sql.Param(DateTime.Now) + ")");
            Equal(where, sql, "t.OrganizationSys", organizationSys);
            Equal(where, sql, "t.RollCallNumber", rollCallNumber);
            Equal(where, sql, "t.RollCallHeaderSys", rollCallHeaderSys);
            Equal(where, sql, "t.RollCallViewSys", rollCallViewSys);
            Equal(where, sql, "t.DeviceName", deviceName);
            Equal(where, sql, "t.CreatedByUserSys", createdByUserSys);
            Equal(where, sql, "t.UpdatedByUserSys", updatedByUserSys);
            Equal(where, sql, "t.ChangeToGroupSys", changeToGroupSys);
            Equal(where, sql, "t.FilterSettingsChanged", filterSettingsChanged);

            string order = OrderBy(orderBy, "t");
            if (top.HasValue)
                order += " LIMIT " + sql.Param(top.Value);
            return Select<BDRollCallHeaders>(sql, where, order);
        }

        /// <summary>
        /// A new roll call header, or an update of the one with the same rollCallHeaderSys (a new
        /// Guid is made when it is null). sortOrderColumns is the name sort column list; a list
        /// that starts with FirstName is stored as FirstNameLastName, any other as
        /// LastNameFirstName. reserved7, reserved17 and reserved18 keep the caller's argument
        /// order; the local store has no column for them. On update the creation date and creator
        /// are kept.
        /// </summary>
        public string InsertUpdateRollCallHeadersQuery(int organizationSys, int rollCallNumber, bool currentValue, bool showGuests, string sortOrderColumns,
            bool completed, bool reserved7, DateTime dateCreated, int createdByUserSys, DateTime dateUpdated, int updatedByUserSys, bool syncRequired,
            Guid? rollCallHeaderSys, DateTime? startDate, DateTime? endDate, bool filterSettingsChanged, object reserved17, bool reserved18,
            string deviceName, Guid? rollCallViewSys, int? changeToGroupSys)
        {
            var header = new BDRollCallHeaders()
            {
                RollCallHeaderSys = rollCallHeaderSys ?? Guid.NewGuid(),
                OrganizationSys = organizationSys,
                RollCallNumber = rollCallNumber,
                CurrentValue = currentValue,
                ShowGuests = showGuests,
                SortOrderMode = sortOrderColumns != null && sortOrderColumns.TrimStart().StartsWith("FirstName", StringComparison.OrdinalIgnoreCase)
                    ? UserNameSortOrderModes.FirstNameLastName : UserNameSortOrderModes.LastNameFirstName,
                Completed = completed,
                DateCreated = dateCreated,
                CreatedByUserSys = createdByUserSys,
                DateUpdated = dateUpdated,
                UpdatedByUserSys = updatedByUserSys,
                SyncRequired = syncRequired,
                StartDate = startDate,
                EndDate = endDate,
                FilterSettingsChanged = filterSettingsChanged,
                DeviceName = deviceName,
                RollCallViewSys = rollCallViewSys,
                ChangeToGroupSys = changeToGroupSys
            };
            return UpsertQuery(header, "DateCreated", "CreatedByUserSys");
        }

        /// <summary>Stores the header as it is: a new row, or an update of the row with its RollCallHeaderSys.</summary>
        public string InsertUpdateRollCallHeadersQuery(BDRollCallHeaders header)
        {
            return UpsertQuery(header);
        }

        #endregion

        #region Roll call details

        /// <summary>
        /// The people of roll calls. currentValue true keeps only those still in their roll call.
        /// activeRollCallOnly keeps only details still in a roll call that is neither deleted nor completed,
        /// newest roll call first. sortClause is a column list such as "DisplayOrder"; without it
        /// the rows follow DisplayOrder.
        /// </summary>
        public DAQuery<BDRollCallDetails> GetRollCallDetailsQuery(Guid? rollCallDetailSys = null, Guid? rollCallHeaderSys = null, int? contactSys = null,
            bool? currentValue = null, string sortClause = null, bool? activeRollCallOnly = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.RollCallDetailSys", rollCallDetailSys);
            Equal(where, sql, "t.RollCallHeaderSys", rollCallHeaderSys);
            Equal(where, sql, "t.ContactSys", contactSys);
            Equal(where, sql, "t.CurrentValue", currentValue);

            DATable table = GetTable(typeof(BDRollCallDetails));
            string order = OrderBy(string.IsNullOrWhiteSpace(sortClause) ? "DisplayOrder" : sortClause, "t");
            if (activeRollCallOnly == true)
            {
                where.Add("t.CurrentValue = 1");
                sql.Append("SELECT " + table.SelectList("t") + " FROM RollCallDetails t" +
                    " INNER JOIN RollCallHeaders h ON h.RollCallHeaderSys = t.RollCallHeaderSys AND h.CurrentValue = 1 AND h.Completed = 0" +
                    Where(where) + " ORDER BY h.DateCreated DESC, " + order.Substring(" ORDER BY ".Length));
                return RegisterQuery<BDRollCallDetails>(sql);
            }
            return Select<BDRollCallDetails>(sql, where, order);
        }

        /// <summary>
        /// A new roll call detail, or an update of the one with the same rollCallDetailSys. On
        /// update the creation date is kept.
        /// </summary>
        public string InsertUpdateRollCallDetailsQuery(Guid rollCallHeaderSys, int contactSys, bool currentValue, int displayOrder, DateTime dateCreated,
            DateTime dateUpdated, Guid rollCallDetailSys, bool? rollCallValue, DateTime? timestamp, bool syncRequired, bool updateTimestampAndAttendance,
            bool updateUserLastArrivalDate)
        {
            var detail = new BDRollCallDetails()
            {
                RollCallDetailSys = rollCallDetailSys,
                RollCallHeaderSys = rollCallHeaderSys,
                ContactSys = contactSys,
                CurrentValue = currentValue,
                DisplayOrder = displayOrder,
                RollCallValue = rollCallValue,
                Timestamp = timestamp,
                DateCreated = dateCreated,
                DateUpdated = dateUpdated,
                SyncRequired = syncRequired,
                UpdateTimestampAndAttendance = updateTimestampAndAttendance,
                UpdateUserLastArrivalDate = updateUserLastArrivalDate
            };
            return UpsertQuery(detail, "DateCreated");
        }

        /// <summary>
        /// Stores the detail as it is, mark and timestamp included. updateTimestampAndAttendance
        /// asks the server to record the mark as attendance.
        /// </summary>
        public string InsertUpdateRollCallDetailsQuery(BDRollCallDetails detail, bool updateTimestampAndAttendance = false)
        {
            if (updateTimestampAndAttendance)
                detail.UpdateTimestampAndAttendance = true;
            return UpsertQuery(detail);
        }

        /// <summary>
        /// Clears the marks and timestamps of everyone in the roll call while it is active and not
        /// completed, and flags the changed rows for sync; a completed or deleted roll call keeps
        /// its marks. Its people's GroupChanged is cleared too; a move still to be sent keeps it
        /// until the sync engine has sent it.
        /// </summary>
        public string ClearUsersRollCallStatusQuery(Guid rollCallHeaderSys)
        {
            var sql = new SqlText();
            string h = sql.Param(rollCallHeaderSys);
            string active = " AND EXISTS (SELECT 1 FROM RollCallHeaders WHERE RollCallHeaderSys = " + h + " AND CurrentValue = 1 AND Completed = 0)";
            return Statement(sql, "UPDATE UsersStatuses SET GroupChanged = 0 WHERE IFNULL(SyncRequired, 0) = 0" + active +
                " AND ContactSys IN (SELECT ContactSys FROM RollCallDetails WHERE RollCallHeaderSys = " + h + "); " +
                "UPDATE RollCallDetails SET RollCallValue = NULL, Timestamp = NULL, SyncRequired = 1, DateUpdated = " + sql.Param(DateTime.Now) +
                " WHERE RollCallHeaderSys = " + h + " AND (RollCallValue IS NOT NULL OR Timestamp IS NOT NULL)" + active);
        }

        #endregion

        #region Roll call filters

        public DAQuery<BDRollCallFilters> GetRollCallFiltersQuery(Guid? rollCallFilterSys = null, Guid? rollCallHeaderSys = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.RollCallFilterSys", rollCallFilterSys);
            Equal(where, sql, "t.RollCallHeaderSys", rollCallHeaderSys);
            return Select<BDRollCallFilters>(sql, where, " ORDER BY t.RollCallFilterType, t.EntitySys");
        }

        /// <summary>A new filter of a roll call (or an update of the one with the same rollCallFilterSys), flagged for sync.</summary>
        public string InsertUpdateRollCallFiltersQuery(Guid rollCallHeaderSys, int rollCallFilterType, int entitySys, Guid rollCallFilterSys)
        {
            return UpsertQuery(new BDRollCallFilters()
            {
                RollCallFilterSys = rollCallFilterSys,
                RollCallHeaderSys = rollCallHeaderSys,
                RollCallFilterType = (RollCallFilterTypes)rollCallFilterType,
                EntitySys = entitySys,
                SyncRequired = true
            });
        }

        /// <summary>Deletes the filters that match the given keys (all of a roll call with rollCallHeaderSys).</summary>
        public string DeleteRollCallFiltersQuery(Guid? rollCallFilterSys, Guid? rollCallHeaderSys)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "RollCallFilterSys", rollCallFilterSys);
            Equal(where, sql, "RollCallHeaderSys", rollCallHeaderSys);
            return Statement(sql, "DELETE FROM RollCallFilters" + Where(where));
        }

        #endregion

        #region Roll call profiles

        /// <summary>
        /// Roll call profiles, sorted by name. active true keeps the profiles that are not deleted.
        /// The other arguments restrict on their column when given.
        /// </summary>
        public DAQuery<BDRollCallViews> GetRollCallViewsQuery(Guid? rollCallProfileSys = null, int? organizationSys = null, string rollCallViewName = null,
            bool? active = null, int? filterGroupSys = null, bool? allowChangeGroupSys = null, int? userTypeBitLegendMode = null, bool? syncRequired = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.RollCallViewSys", rollCallProfileSys);
            Equal(where, sql, "t.OrganizationSys", organizationSys);
            Equal(where, sql, "t.RollCallViewName", rollCallViewName);
            Equal(where, sql, "t.CurrentValue", active);
            Equal(where, sql, "t.FilterGroupSys", filterGroupSys);
            Equal(where, sql, "t.AllowChangeGroupSys", allowChangeGroupSys);
            Equal(where, sql, "t.UserTypeBitLegendMode", userTypeBitLegendMode);
            Equal(where, sql, "t.SyncRequired", syncRequired);
            return Select<BDRollCallViews>(sql, where, " ORDER BY t.RollCallViewName COLLATE NOCASE");
        }

        /// <summary>
        /// A new profile, or an update of the one with the same rollCallViewSys (a new Guid is
        /// made when it is null). fontColor is hex without "#". sortByFirstName stores
        /// FirstNameLastName, otherwise LastNameFirstName. reserved15 and reserved17 keep the
        /// caller's argument order; the local store has no column for them. On update the
        /// creation date and creator are kept.
        /// </summary>
        public string InsertUpdateRollCallViewsQuery(int organizationSys, string rollCallViewName, DateTime dateCreated, int createdByUserSys,
            DateTime dateUpdated, int updatedByUserSys, Guid? rollCallViewSys, int fontSize, string fontColor, int? filterGroupSys, int maxNumOfColumns,
            bool allowChangeGroupSys, bool currentValue, bool syncRequired, object reserved15, int userTypeBitLegendMode, bool reserved17, bool sortByFirstName)
        {
            var view = new BDRollCallViews()
            {
                RollCallViewSys = rollCallViewSys ?? Guid.NewGuid(),
                OrganizationSys = organizationSys,
                RollCallViewName = rollCallViewName,
                DateCreated = dateCreated,
                CreatedByUserSys = createdByUserSys,
                DateUpdated = dateUpdated,
                UpdatedByUserSys = updatedByUserSys,
                FontSize = fontSize,
                FontColor = fontColor,
                FilterGroupSys = filterGroupSys,
                MaxNumOfColumns = maxNumOfColumns,
                AllowChangeGroupSys = allowChangeGroupSys,
                CurrentValue = currentValue,
                SyncRequired = syncRequired,
                UserTypeBitLegendMode = (UserTypeBitLegendModes)userTypeBitLegendMode,
                SortOrderMode = sortByFirstName ? UserNameSortOrderModes.FirstNameLastName : UserNameSortOrderModes.LastNameFirstName
            };
            return UpsertQuery(view, "DateCreated", "CreatedByUserSys");
        }

        public DAQuery<BDRollCallViewFilters> GetRollCallViewFiltersQuery(Guid? rollCallViewFilterSys = null, Guid? rollCallViewSys = null,
            int? rollCallFilterType = null, int? entitySys = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.RollCallViewFilterSys", rollCallViewFilterSys);
            Equal(where, sql, "t.RollCallViewSys", rollCallViewSys);
            Equal(where, sql, "t.RollCallFilterType", rollCallFilterType);
            Equal(where, sql, "t.EntitySys", entitySys);
            return Select<BDRollCallViewFilters>(sql, where, " ORDER BY t.RollCallFilterType, t.EntitySys");
        }

        /// <summary>A new filter of a profile (or an update of the one with the same rollCallViewFilterSys), flagged for sync.</summary>
        public string InsertUpdateRollCallViewFiltersQuery(Guid rollCallViewSys, int rollCallFilterType, int entitySys, Guid rollCallViewFilterSys)
        {
            return UpsertQuery(new BDRollCallViewFilters()
            {
                RollCallViewFilterSys = rollCallViewFilterSys,
                RollCallViewSys = rollCallViewSys,
                RollCallFilterType = (RollCallFilterTypes)rollCallFilterType,
                EntitySys = entitySys,
                SyncRequired = true
            });
        }

        /// <summary>Deletes the profile filters that match the given keys (all of a profile with rollCallViewSys).</summary>
        public string DeleteRollCallViewFiltersQuery(Guid? rollCallViewFilterSys, Guid? rollCallViewSys)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "RollCallViewFilterSys", rollCallViewFilterSys);
            Equal(where, sql, "RollCallViewSys", rollCallViewSys);
            return Statement(sql, "DELETE FROM RollCallViewFilters" + Where(where));
        }

        #endregion

        #region Lookups

        /// <summary>Present, not present and unknown, in that order.</summary>
        public DAQuery<BDRollCallStatuses> GetRollCallStatusesQuery()
        {
            return Select<BDRollCallStatuses>(new SqlText(), new List<string>(), " ORDER BY t.RollCallValue IS NULL, t.RollCallValue DESC");
        }

        /// <summary>The groups sorted by name, or the one with groupSys.</summary>
        public DAQuery<BDGroup> GetGroupsQuery(int? groupSys = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.GroupSys", groupSys);
            return Select<BDGroup>(sql, where, " ORDER BY t.Name COLLATE NOCASE");
        }

        /// <summary>The locations sorted by name, or the one with locationSys.</summary>
        public DAQuery<BDLocation> GetLocationsQuery(int? locationSys = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.LocationSys", locationSys);
            return Select<BDLocation>(sql, where, " ORDER BY t.LocationName COLLATE NOCASE");
        }

        /// <summary>The statuses sorted by name. entityVisibilityMode 1 keeps only the visible ones.</summary>
        public DAQuery<BDStatus> GetStatusesQuery(int? statusSys = null, int? entityVisibilityMode = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.StatusSys", statusSys);
            if (entityVisibilityMode == 1)
                where.Add("t.Visible = 1");
            return Select<BDStatus>(sql, where, " ORDER BY t.Status COLLATE NOCASE");
        }

        /// <summary>The status types sorted by name. entityVisibilityMode 1 keeps only the visible ones.</summary>
        public DAQuery<BDStatusTypes> GetStatusTypesQuery(int? statusTypeSys = null, int? entityVisibilityMode = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.StatusTypeSys", statusTypeSys);
            if (entityVisibilityMode == 1)
                where.Add("t.Visible = 1");
            return Select<BDStatusTypes>(sql, where, " ORDER BY t.StatusTypeName COLLATE NOCASE");
        }

        /// <summary>
        /// The user types. healthCare false leaves out the types that exist only in health-care
        /// mode; allowGuests false leaves out the guest type.
        /// </summary>
        public DAQuery<BDUserTypes> GetUserTypesQuery(int? userTypeSys = null, bool? healthCare = null, bool? allowGuests = null)
        {
            var sql = new SqlText();
            var where = new List<string>();
            Equal(where, sql, "t.UserTypeSys", userTypeSys);
            if (healthCare == false)
                where.Add("t.HealthCare = 0");
            if (allowGuests == false)
                where.Add("t.Guest = 0");
            return Select<BDUserTypes>(sql, where, " ORDER BY t.UserTypeSys");
        }

        public DAQuery<BDCustomColumns> GetCustomColumnsQuery()
        {
            return Select<BDCustomColumns>(new SqlText(), new List<string>(), " ORDER BY t.CustomColumnSys");
        }

        public DAQuery<BDDataTypeFormats> GetDataTypeFormatsQuery()
        {
            return Select<BDDataTypeFormats>(new SqlText(), new List<string>(), " ORDER BY t.DataTypeFormatSys");
        }

        /// <summary>The inputs (relays) of the input module, by number.</summary>
        public DAQuery<BDInput> GetInputsQuery()
        {
            return Select<BDInput>(new SqlText(), new List<string>(), " ORDER BY t.Sys");
        }

        #endregion

        #region Input-relay devices

        /// <summary>The input-relay devices by key. Every caller passes includeNone false; it is not used.</summary>
        public DAQuery<BDDevices> GetDevicesQuery(bool includeNone)
        {
            return Select<BDDevices>(new SqlText(), new List<string>(), " ORDER BY t.DeviceSys");
        }

        /// <summary>A new device; the database makes its DeviceSys.</summary>
        public string GetDeviceInsertQuery(string deviceName, string ipAddress, int port)
        {
            var sql = new SqlText();
            return Statement(sql, "INSERT INTO Devices (DeviceName, IPAddress, Port) VALUES (" +
                sql.Param(deviceName) + ", " + sql.Param(ipAddress) + ", " + sql.Param(port) + ")");
        }

        public string GetDeviceUpdateQuery(int deviceSys, string deviceName, string ipAddress, int port)
        {
            var sql = new SqlText();
            return Statement(sql, "UPDATE Devices SET DeviceName = " + sql.Param(deviceName) + ", IPAddress = " + sql.Param(ipAddress) +
                ", Port = " + sql.Param(port) + " WHERE DeviceSys = " + sql.Param(deviceSys));
        }

        public string GetDeviceDeleteQuery(int deviceSys)
        {
            var sql = new SqlText();
            return Statement(sql, "DELETE FROM Devices WHERE DeviceSys = " + sql.Param(deviceSys));
        }

        #endregion
    }
}

/*
 * Static helpers for a WPF roll call screen. They cover display work (a locked, sorted color
 * cache, contact pictures, relative date text, phone number formatting with the PhoneNumbers
 * library, filter labels) and in-place filtering of user status tables. They also run the roll
 * call lifecycle through DACommon.CurrentObject.DALocal: most roll call methods build SQL strings,
 * run them as a batch, then call SyncEngine.SynchronizeAsync when DASettings.EnableAutoSynch is
 * on. SaveDefaultRollCallProfile writes the profile held in EBOfflineData and can then call
 * CreateOrReconfigureRollCall on the active roll call. OpenRollCallProfile finds or creates the
 * active roll call and marks scanned users in it. DASettings.LastUsedRollCallProfile links these
 * paths: CreateOrReconfigureRollCall sets it and SaveDefaultRollCallProfile reads it.
 */
using DAEIOBoard;
using DAEIOBoard.BasicData;
using GlobalLibrary;
using HelperLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZenreVio.Classes;
using ZenreVio.ControlsEventArgs;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ZenreVio
{
	public static class Functions
	{
		/// <summary>
		/// Shared by all callers. Keys are "#"-prefixed color strings kept in sorted order, which
		/// BinarySearch and BinaryAdd below rely on. ArrayLock guards every read and write.
		/// </summary>
		private static MapArrayListSlim<string, Color> mapColors = new MapArrayListSlim<string, Color>(true, 100);

        /// <summary>
        /// Blank keys give white. Other invalid text is not caught here.
        /// </summary>
        public static Color ConvertToColor(string colorKey)
		{
			return ConvertToColor(colorKey, Colors.White);
        }

        /// <summary>
        /// "FF0000" and "#FF0000" share one cache entry because the "#" is added before lookup.
        /// Text that ColorConverter cannot parse throws from ConvertFromString and is not cached.
        /// Blank or whitespace keys return defaultColor without touching the cache.
        /// </summary>
        public static Color ConvertToColor(string colorKey, Color defaultColor)
        {
            if (string.IsNullOrWhiteSpace(colorKey)) return defaultColor;
			if (!colorKey.StartsWith("#")) colorKey = "#" + colorKey;

			Color c;
			
            // The lookup holds the read lock across the search and the read, so an insert by
            // another thread cannot shift the entry in between. A miss is checked again under the
            // write lock below, so two threads that miss together still add the key only once.
            int idx;
            mapColors.ArrayLock.EnterReadLock();
            try
            {
                idx = mapColors.BinarySearch(colorKey);
                if (idx >= 0)
                {
                    return mapColors[idx].Value;
                }
            }
            finally
            {
                mapColors.ArrayLock.ExitReadLock();
            }

			// Parsing runs outside both locks, so a slow or failing conversion never holds the
			// lock.
			c = (Color)ColorConverter.ConvertFromString(colorKey);
			// If the write lock cannot be taken within MillisecondsTimeout, the parsed color is
			// still returned but not cached, and the next call for that key parses again.
			if (mapColors.ArrayLock.TryEnterWriteLock(mapColors.MillisecondsTimeout))
			{
				try
				{
					idx = mapColors.BinarySearch(colorKey);
					if (idx < 0)
					{
						mapColors.BinaryAdd(colorKey, c);
					}
				}
				finally
				{
					mapColors.ArrayLock.ExitWriteLock();
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Warning: could not enter write lock mode for mapColors.");
            }

			return c;
        }
        /// <summary>
        /// Only the file name of the stored location is used. For example, "C:\old\pics\a.jpg"
        /// resolves to "a.jpg" inside Global.UserPicturesPath. Blank input or a missing file gives
        /// null.
        /// </summary>
        public static BitmapImage GetPersonImage(string contactPictureLocation)
        {
            if (string.IsNullOrWhiteSpace(contactPictureLocation)) return null;

            string picLocation = Path.Combine(Global.UserPicturesPath, Path.GetFileName(contactPictureLocation));

            if (File.Exists(picLocation))
            {
                BitmapImage bi = new BitmapImage();
                // BitmapImage.UriSource must be in a BeginInit/EndInit block.
                bi.BeginInit();
                // The image's embedded color profile is not applied when decoding.
                bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                bi.CacheOption = BitmapCacheOption.OnLoad; // Prevents the file stream to lock the file.
                bi.UriSource = new Uri(picLocation);
                bi.EndInit();

                return bi;
            }
            else
                return null;
        }
        /// <summary>
        /// Uses the current culture's short date and short time patterns joined by " at ". GetDate
        /// may replace the date part with a relative word such as "Today".
        /// </summary>
        public static string GetFormattedDateTime(DateTime dt)
        {
            string datePattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            string timePattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern;
            string seperator = " at ";

            return GetFormattedDateTime(dt, datePattern, timePattern, seperator);
        }
        /// <summary>
        /// An empty dateFormat or timeFormat drops that part and the separator. A null format is
        /// passed on, so the helper's culture default applies. A null separator becomes one space.
        /// Trim covers a part that comes back empty. For example, GetDate returns "" for year 1900,
        /// so " at 10:30" becomes "at 10:30".
        /// </summary>
        public static string GetFormattedDateTime(DateTime dt, string dateFormat, string timeFormat, string separator)
        {
            if (separator is null)
                separator = " ";

            var sb = new StringBuilder();

            try
            {
                if (dateFormat != string.Empty)
                    sb.Append(GetDate(dt, dateFormat));

                if (dateFormat != string.Empty && timeFormat != string.Empty)
                    sb.Append(separator);

                if (timeFormat != string.Empty)
                    sb.Append(GetTime(dt, timeFormat));

                return sb.ToString().Trim();
            }
            finally
            {
                sb = null;
            }
        }

        private static string GetDate(DateTime? d)
        {
            return GetDate(d, null);
        }
        /// <summary>
        /// Checks run in a fixed order, so an earlier match wins. Null or MinValue gives
        /// "Unspecified". Then come yesterday, today and tomorrow, then a weekday name for dates 2
        /// to 6 days ahead, then empty text for years up to 1901, and finally the date in
        /// dateEBFormat. Past dates before yesterday always reach the formatted case.
        /// </summary>
        private static string GetDate(DateTime? d, string dateEBFormat)
        {
            string unspecified = "Unspecified";
            string today = "Today";
            string tomorrow = "Tomorrow";
            string yesterday = "Yesterday";

            if (dateEBFormat is null)
                dateEBFormat = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

            if (!d.HasValue || d.Value == DateTime.MinValue)
                return unspecified;

            if (d.Value.Date.CompareTo(DateTime.Now.Date.AddDays(-1.0)) == 0)
                return yesterday;

            if (d.Value.Date.CompareTo(DateTime.Now.Date) == 0)
                return today;

            if (d.Value.Date.CompareTo(DateTime.Now.Date.AddDays(1.0)) == 0)
                return tomorrow;

            // The window is strictly after today and before today + 7. Tomorrow already returned
            // above, so if today is Monday, Wednesday gives "Wednesday" and next Monday gives a
            // formatted date. DayOfWeek.ToString() yields the English enum name whatever the
            // culture.
            if (d.Value.Date > DateTime.Today && d.Value.Date.CompareTo(DateTime.Now.Date.AddDays(7.0)) < 0)
                return d.Value.Date.DayOfWeek.ToString();

            // Dates in or before 1901 produce no text at all, rather than a formatted date.
            if (d.Value.Year <= 1901)
                return String.Empty;

            return d.Value.ToString(dateEBFormat);
        }
        private static string GetTime(DateTime? t)
        {
            return GetTime(t, null);
        }
        /// <summary>
        /// The default format is the culture's long time pattern with the time separator plus "ss"
        /// removed. For example, "HH:mm:ss" becomes "HH:mm" and "h:mm:ss tt" becomes "h:mm tt".
        /// Unlike GetDate, a missing time gives empty text.
        /// </summary>
        private static string GetTime(DateTime? t, string timeEBFormat)
        {
            string longTimeFormat = System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern;
            longTimeFormat = longTimeFormat.Replace(System.Globalization.DateTimeFormatInfo.CurrentInfo.TimeSeparator + "ss", "");

            if (timeEBFormat is null)
                timeEBFormat = longTimeFormat;

            if (!t.HasValue || t.Value == DateTime.MinValue)
                return string.Empty;

            return t.Value.ToString(timeEBFormat);
        }
        public static void FilterUsersStatusesByGroups(DataTable dt, int groupSys)
        {
            FilterUsersStatusesByGroups(dt, new List<int>() { groupSys });
        }
        /// <summary>
        /// Removes rows in place unless their "GroupSysList" cell, a "|"-separated list of ints,
        /// shares at least one id with groups. For example, with groups {7}, "3|7|" stays and "2"
        /// is removed. An empty or DBNull cell has no ids, so its row is removed. A non-numeric
        /// entry makes Convert.ToInt32 throw. A table without the column is left unchanged.
        /// </summary>
        public static void FilterUsersStatusesByGroups(DataTable dt, List<int> groups)
		{
			if (dt == null || dt.Rows.Count == 0 || groups == null || groups.Count == 0)
				return;

            int idx = dt.Columns.IndexOf("GroupSysList");
            if (idx < 0) return;

            // The caller's list is copied before sorting so it is not reordered. Sorting is needed
            // for BinarySearch below.
            groups = new List<int>(groups);
            groups.Sort();
            // Runs from the last row down so RemoveAt does not shift rows that are still to be
            // visited.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
			{
                List<int> userGroups = Convert.ToString(dt.Rows[i][idx]).Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => Convert.ToInt32(x.Trim())).ToList();
                bool inGroup = false;
				foreach (int group in userGroups)
				{
					if (groups.BinarySearch(group) >= 0)
					{
						inGroup = true;
                        break;
                    }
				}

				if (!inGroup)
				{
                    dt.Rows.RemoveAt(i);
                }
            }
		}
        public static void FilterUsersStatusesByRollCallStatuses(DataTable dt, bool? rollCallStatus)
        {
            FilterUsersStatusesByRollCallStatuses(dt, new List<bool?>() { rollCallStatus });
        }
        /// <summary>
        /// Keeps only rows whose RollCallStatus is one of the given values. A DBNull or null cell
        /// counts as null, so a list holding null keeps unset rows. For example, {true} keeps only
        /// present rows, and {null, false} keeps unset and absent rows. The table is changed in
        /// place, from the end so indexes stay valid.
        /// </summary>
        public static void FilterUsersStatusesByRollCallStatuses(DataTable dt, List<bool?> rollCallStatuses)
        {
            if (dt == null || dt.Rows.Count == 0 || rollCallStatuses == null || rollCallStatuses.Count == 0)
                return;

            int idx = dt.Columns.IndexOf("RollCallStatus");
            if (idx < 0) return;

            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                bool? rollCallStatus = null;

				if (dt.Rows[i][idx] != DBNull.Value && dt.Rows[i][idx] != null)
					rollCallStatus = AdvConvert.ToBoolean(dt.Rows[i][idx]);

				if (!rollCallStatuses.Contains(rollCallStatus))
                {
					dt.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below parent. Each child is tested, then its whole
        /// subtree, before the next sibling. The first match is returned, or null when none is
        /// found. parent itself is never tested.
        /// </summary>
        public static TVisual GetVisualChild<TVisual>(DependencyObject parent) where TVisual : Visual
        {
            TVisual child = default(TVisual);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as TVisual;

                if (child is null)
                {
                    child = GetVisualChild<TVisual>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
		/// <summary>
		/// Strips only '-', '\', '/', '(', ')' and spaces. Digits, '+', dots and letters stay. For
		/// example, "(555) 123-4567" becomes "5551234567". Null or empty input is returned as
		/// given.
		/// </summary>
		public static string UnformatPhoneNumber(string str)
		{
			if (String.IsNullOrEmpty(str))
				return str;

			str = str.Replace("-", String.Empty);
			str = str.Replace("\\", String.Empty);
			str = str.Replace("/", String.Empty);
			str = str.Replace("(", String.Empty);
			str = str.Replace(")", String.Empty);
			str = str.Replace(" ", String.Empty);
			return str;
		}
		/// <summary>
		/// True as soon as one character is numeric. Char.IsNumber also accepts Unicode numerals
		/// beyond 0-9.
		/// </summary>
		public static bool PhoneNumberContainsNumber(string str)
		{
			if (String.IsNullOrEmpty(str))
				return false;

			foreach (char c in str)
			{
				if (Char.IsNumber(c))
					return true;
			}
			return false;
		}
		/// <summary>
		/// The input is returned unchanged when it is null, one character or shorter after
		/// trimming, has no digits, has 5 or fewer characters once separators are removed, uses
		/// format None, or fails to parse or format. For example, "12-345" unformats to "12345",
		/// which is five characters, so it comes back as "12-345".
		/// </summary>
		public static string FormatPhoneNumber(string str, PhoneNumberFormats format)
		{
			try
			{
				if (str == null || str.Trim().Length <= 1 || format == PhoneNumberFormats.None || !PhoneNumberContainsNumber(str)) return str;

				string strUnformatted = UnformatPhoneNumber(str);
				if (strUnformatted == null || strUnformatted.Trim().Length <= 5) return str;

                PhoneNumbers.PhoneNumber phoneNumber;
				PhoneNumbers.PhoneNumberUtil phoneUtil = PhoneNumbers.PhoneNumberUtil.GetInstance();
				// A number without an international prefix is read as a local number of this
				// machine's region.
				string defaultRegion = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;

                // A leading "00" is turned into "+" so the library reads what follows as a country
                // code. For example, "0044 20 7946" becomes "+44207946" before parsing. Other
                // input is parsed in its original form, punctuation included.
                if (strUnformatted.StartsWith("00"))
				{
					strUnformatted = "+" + strUnformatted.Substring(2);
					phoneNumber = phoneUtil.Parse(strUnformatted, defaultRegion);
				}
				else
				{
					phoneNumber = phoneUtil.Parse(str, defaultRegion);
				}

				switch (format)
				{
					// A leading "00" was already turned into "+" above, so such numbers match the
					// "+" test. Any number longer than 12 characters after separator removal is
					// also treated as international.
					case PhoneNumberFormats.Auto:
						{
							// International numbers use the international format, local numbers the national format.
							if (strUnformatted.StartsWith("+") || strUnformatted.StartsWith("00") || strUnformatted.Length > 12)
								return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.INTERNATIONAL);
							else
								return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.NATIONAL);
						}
					case PhoneNumberFormats.National:
						return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.NATIONAL);
					case PhoneNumberFormats.E164:
						return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.E164);
					case PhoneNumberFormats.International:
						return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.INTERNATIONAL);
					case PhoneNumberFormats.RFC3966:
						return phoneUtil.Format(phoneNumber, PhoneNumbers.PhoneNumberFormat.RFC3966);
				}
			}
			catch (Exception ex)
			{
                // Parse failures, such as the library's NumberParseException for text it cannot
                // read, end up here and are only logged. The method then returns the input as
                // given.
                Trace.WriteLine(ex.ToStringRecursive());
            }

			return str;
        }
        /// <summary>
        /// Phone formatting applies only when the first system column mapped to mappedColumn holds
        /// a string value whose data format is PhoneNumber. That column's PhoneNumberFormat is then
        /// used. In every other case the number is returned unchanged, and the same happens for
        /// null or empty columns, None, or input of one character or less.
        /// </summary>
        public static string FormatPhoneNumber(List<BDCustomColumns> customColumns, CustomColumnMappedColumn mappedColumn, string phoneNumber)
        {
            if (customColumns is null || customColumns.Count == 0 || 
                mappedColumn == CustomColumnMappedColumn.None ||
                string.IsNullOrWhiteSpace(phoneNumber) || 
                phoneNumber.Length <= 1) return phoneNumber;

            BDCustomColumns customColumn = customColumns.FirstOrDefault(x => x.IsSystem && x.MappedColumn == mappedColumn);

            if (customColumn is not null &&
                customColumn.SettingValueType == SettingValueTypes.StringValue &&
                customColumn.DataTypeFormat is not null &&
                customColumn.DataTypeFormat.StringDataFormat == StringDataFormats.PhoneNumber)
                return FormatPhoneNumber(phoneNumber, customColumn.PhoneNumberFormat);
            else
                return phoneNumber;
        }
        /// <summary>
        /// Lists up to maxVisibleItems names, then counts the rest. With A..E and the default 3 it
        /// gives "A, B, C, and 2 others". With four items it gives "A, B, C, and 1 other". With
        /// maxVisibleItems 0 and five items it gives "5 others". A null or empty list returns
        /// defaultText, and null names show as "Unknown".
        /// </summary>
        public static string FormatLabelFilter<T>(List<BDItem<T>> list, int maxVisibleItems = 3, string defaultText = "All")
        {

            if (list is null || list.Count == 0)
                return defaultText;

            var sb = new StringBuilder();
            int i = 0;

            // Append visible items
            for (; i < list.Count && i < maxVisibleItems; i++)
            {
                if (i > 0)
                    sb.Append(", ");

                sb.Append(list[i].Name ?? "Unknown"); // Use fallback
            }

            // If there are more items than max visible ones, show count of remaining items
            if (i < list.Count)
            {
                if (i > 0)
                    sb.Append(", and ");

                sb.Append($"{list.Count - i} other{(list.Count - i != 1 ? "s" : "")}");
            }

            return sb.ToString();
        }
		/// <summary>
		/// Picks the users either from the saved profile defaultRollCallProfile or, when that is
		/// null, from EBOfflineData.CustomRollCallProfileValues. It then inserts a new header with
		/// numbered details, or reconfigures the header found for rollCallHeaderSys. Filter rows
		/// are rebuilt, and all writes run in one ExecuteNonQuery batch. The header is then
		/// reloaded and returned. It throws when a profile id is given but not found.
		/// </summary>
		public static BDRollCallHeaders CreateOrReconfigureRollCall(Guid? rollCallHeaderSys = null, Guid? defaultRollCallProfile = null)
        {
			List<BDUsersStatuses> users;

            var queries = new List<string>();

            BDRollCallViews rcView = null;
            List<BDRollCallViewFilters> rcViewFilters = new List<BDRollCallViewFilters>();
            if (defaultRollCallProfile.HasValue)
			{
                rcView = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViews>(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(defaultRollCallProfile, null, null, true))?.FirstOrDefault();
				
				if (rcView is null) 
					throw new Exception("Roll Call profile is not found.");

                rcViewFilters = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallViewFilters>(DACommon.CurrentObject.DALocal.GetRollCallViewFiltersQuery(null, defaultRollCallProfile)).ToList();

                // The profile's filter rows are split by type into four id lists for the users
                // query. The group filter is applied in memory afterwards.
                var locations = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.StatusLocation).Select(x => x.EntitySys).ToList();
				var statuses = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.Status).Select(x => x.EntitySys).ToList();
				var statusTypes = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.StatusType).Select(x => x.EntitySys).ToList();
                var orgLocations = rcViewFilters.Where(x => x.RollCallFilterType == RollCallFilterTypes.UserLocation).Select(x => x.EntitySys).ToList();
                string orderBy = Global.FormatUserNameSortOrderColumns(rcView.SortOrderMode);
                users = DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(
                    null, null, null, locations, statuses, statusTypes, null, null, null, null, null, null, null, null, orderBy, null, (int)rcView.UserTypeBitLegendMode,
                    orgLocations));

                // Filter users to those within the group.
                if (rcView.FilterGroupSys > 0)
                {
                    // FilterGroupSys > 0 is false for null, so users are limited only when a
                    // positive group is set.
                    users = users.Where(x => x.GroupSysCollection.Contains(rcView.FilterGroupSys.Value)).ToList();
                }
            }
			else
			{
                // Allowed user types are those of the current health care setting. A non-empty
                // custom selection narrows them by intersection, and an empty selection keeps them
                // all.
                var userTypes = DACommon.CurrentObject.DALocal.LoadSQL<BDUserTypes>(DACommon.CurrentObject.DALocal.GetUserTypesQuery(healthCare: DASettings.HealthCare)).Select(x => x.UserTypeSys).ToList();
                if (EBOfflineData.CustomRollCallProfileValues.UserTypes.Count > 0)
                {
                    userTypes = EBOfflineData.CustomRollCallProfileValues.UserTypes.Select(x => x.Sys).Intersect(userTypes).ToList();
                }

                var locations = EBOfflineData.CustomRollCallProfileValues.StatusLocations.Select(x => x.Sys).ToList();
				var statuses = EBOfflineData.CustomRollCallProfileValues.Statuses.Select(x => x.Sys).ToList();
				var statusTypes = EBOfflineData.CustomRollCallProfileValues.StatusTypes.Select(x => x.Sys).ToList();
                var orgLocations = EBOfflineData.CustomRollCallProfileValues.OrganizationLocations.Select(x => x.Sys).ToList();

                string orderBy = Global.FormatUserNameSortOrderColumns(EBOfflineData.CustomRollCallProfileValues.SortOrder);

                users = DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(
                    null, null, null, locations, statuses, statusTypes, null, null, null, null, null, null, null, userTypes, orderBy, null, null, orgLocations));

				if (EBOfflineData.CustomRollCallProfileValues.Groups.Count > 0)
                {
					// Sorted so BinarySearch works. Users sharing no group with the selection are
					// removed, from the end of the list. An empty group selection applies no group
					// filter.
					var groups = EBOfflineData.CustomRollCallProfileValues.Groups.Select(x => x.Sys).OrderBy(x => x).ToList();
                    for (int i = users.Count - 1; i >= 0; i--)
					{
						bool inGroup = false;
						foreach(int group in users[i].GroupSysCollection)
						{
							if (groups.BinarySearch(group) >= 0)
							{
								inGroup = true;
								break;
							}
						}

						if (!inGroup)
						{
							users.RemoveAt(i);
						}
                    }
                }
            }

			BDRollCallHeaders header = null;
            if (rollCallHeaderSys.HasValue)
            {
                header = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
            }
			
			// If roll call header is not found, then a new roll call is created.
            if (header is null)
            {
                // A new header id is made whenever the lookup found nothing, including when
                // rollCallHeaderSys was given but has no stored header. Random.Next excludes its
                // upper bound, so randomNo lies in 100000..999998.
                rollCallHeaderSys = Guid.NewGuid();
                int randomNo = new Random().Next(100_000, 999_999);
                queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(DASettings.OrganizationSys, randomNo, true, DASettings.ShowGuests,
                    Global.FormatUserNameSortOrderColumns(rcView?.SortOrderMode ?? EBOfflineData.CustomRollCallProfileValues.SortOrder), false, true, DateTime.Now, DASettings.UserSys, DateTime.Now, DASettings.UserSys, true, rollCallHeaderSys, null, null, true, null, false, Environment.MachineName, defaultRollCallProfile, rcView?.FilterGroupSys));

				// DisplayOrder is 1-based and follows the users list, which is already sorted by
				// the query's orderBy.
				for (int i = 0; i < users.Count; i++)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(rollCallHeaderSys.Value, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));
                }
            }
            else
            {
				rollCallHeaderSys = header.RollCallHeaderSys;
				header.SyncRequired = true;
				header.DateUpdated = DateTime.Now;
				if (header.UpdatedByUserSys <= 0)
				{
					header.UpdatedByUserSys = DASettings.UserSys;
				}
				header.SortOrderMode = rcView?.SortOrderMode ?? EBOfflineData.CustomRollCallProfileValues.SortOrder;
				header.DeviceName = Environment.MachineName;
				header.RollCallViewSys = defaultRollCallProfile;
                header.ChangeToGroupSys = rcView?.FilterGroupSys;
				header.FilterSettingsChanged = true;
                queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(header));

				var details = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>(DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(rollCallHeaderSys: rollCallHeaderSys, sortClause: "DisplayOrder"));

				// A soft reset: every existing detail is first set CurrentValue = false. Users
				// still selected are switched back on with a new DisplayOrder, and new users get
				// inserted rows. For example, with details A, B, C and users C, D: C is kept at
				// order 1, D is inserted at order 2, and A and B stay stored with CurrentValue
				// false.
				foreach (var d in details)
				{
                    d.DateUpdated = DateTime.Now;
                    d.CurrentValue = false;
                    d.SyncRequired = true;
                }

                for (int i = 0; i < users.Count; i++)
                {
					var detail = details.FirstOrDefault(x => x.ContactSys == users[i].ContactSys);
					if (detail != null)
					{
						detail.CurrentValue = true;
                        detail.DisplayOrder = i + 1;
                    }
					else
					{
                        queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(rollCallHeaderSys.Value, users[i].ContactSys, true, i + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(), null, null, true, true, false));
                    }
                }

                // Every loaded detail is written back, both the switched-off ones and the ones
                // kept.
                foreach (var d in details)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(d));
                }
            }

            // The delete is queued before the inserts that follow, so the batch replaces all
            // filters of this header instead of adding to old ones.
            queries.Add(DACommon.CurrentObject.DALocal.DeleteRollCallFiltersQuery(null, rollCallHeaderSys));
            if (defaultRollCallProfile.HasValue)
			{
                // rcView is non-null here, because the profile branch above throws when it is not
                // found.
                if (rcView.FilterGroupSys.HasValue)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.Group, rcView.FilterGroupSys.Value, Guid.NewGuid()));
                }

				// UNKNOWN and All are skipped because they are not single user types. Each remaining
				// flag is matched to UserTypes by enum name, so the two enums must keep matching
				// member names or Enum.Parse throws.
				foreach (UserTypeBitLegendModes userType in Enum.GetValues(typeof(UserTypeBitLegendModes)))
				{
					switch (userType)
					{
						case UserTypeBitLegendModes.UNKNOWN:
						case UserTypeBitLegendModes.All:
							continue;
					}

					// A flag is included when all its bits are in the profile's mode. For example,
					// a mode of Staff|Visitor adds one UserType filter row for Staff and one for
					// Visitor.
					if ((userType & rcView.UserTypeBitLegendMode) == userType)
					{
                        queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.UserType, (int)(UserTypes)Enum.Parse(typeof(UserTypes), userType.ToString()), Guid.NewGuid()));
                    }
                }

                // The profile's own filter rows are copied onto the header, keeping their type and
                // entity id, each with a new id.
                foreach (BDRollCallViewFilters rcViewFilter in rcViewFilters)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)rcViewFilter.RollCallFilterType, rcViewFilter.EntitySys, Guid.NewGuid()));
                }
            }
			else
			{
                // Without a profile, one filter row is written per selected status type, status,
                // group, status location, organization location and user type.
                foreach (var statusType in EBOfflineData.CustomRollCallProfileValues.StatusTypes)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.StatusType, statusType.Sys, Guid.NewGuid()));
                }

                foreach (var status in EBOfflineData.CustomRollCallProfileValues.Statuses)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.Status, status.Sys, Guid.NewGuid()));
                }

                foreach (var group in EBOfflineData.CustomRollCallProfileValues.Groups)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.Group, group.Sys, Guid.NewGuid()));
                }

                foreach (var statusLocation in EBOfflineData.CustomRollCallProfileValues.StatusLocations)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.StatusLocation, statusLocation.Sys, Guid.NewGuid()));
                }

                foreach (var orgLocation in EBOfflineData.CustomRollCallProfileValues.OrganizationLocations)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.UserLocation, orgLocation.Sys, Guid.NewGuid()));
                }

                foreach (var userType in EBOfflineData.CustomRollCallProfileValues.UserTypes)
                {
                    queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallFiltersQuery(rollCallHeaderSys.Value, (int)RollCallFilterTypes.UserType, userType.Sys, Guid.NewGuid()));
                }
            }

            if (queries.Count > 0)
            {
				// The header, detail and filter statements all run in this one call, in the order
				// they were queued.
				DACommon.CurrentObject.DALocal.ExecuteNonQuery(queries, true);
			}

			// Null when the custom values were used. SaveDefaultRollCallProfile compares this with
			// the profile being saved.
			DASettings.LastUsedRollCallProfile = defaultRollCallProfile;
			if (DASettings.EnableAutoSynch)
			{
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
            }

			// Both header branches above assign rollCallHeaderSys, so the stored header is
			// reloaded here and returned with its database values.
			if (rollCallHeaderSys.HasValue)
			{
				return DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetRollCallHeadersQuery(rollCallHeaderSys, null, null, null, null, null, true))?.FirstOrDefault();
			}

			return null;
        }
        /// <summary>
        /// Each detail counts by its UserStatus.RollCallValue when UserStatus is present, otherwise
        /// by its own RollCallValue: true is Present, false is Not Present, null is Remaining. For
        /// example, values true, true, false, null, null give "5 People, 2 Present, 1 Not Present,
        /// 2 Remaining". Null input gives empty text.
        /// </summary>
        public static string GenerateRollCallSummary(BDRollCallHeaders rcHeader, List<BDRollCallDetails> rcDetails)
        {
            if (rcHeader is null || rcDetails is null)
                return string.Empty;

			int total = 0;
			int present = 0;
            int notPresent = 0;
            int notYetSubmitted = 0;

			string started = "Not Started";
            if (rcDetails != null)
			{
                total = rcDetails.Count;
				notYetSubmitted = rcDetails.Count(x => x.UserStatus == null ? x.RollCallValue == null : x.UserStatus.RollCallValue == null);
                present = rcDetails.Count(x => x.UserStatus == null ? (x.RollCallValue ?? false) : (x.UserStatus.RollCallValue ?? false));
                notPresent = rcDetails.Count(x => x.UserStatus == null ? x.RollCallValue == false : x.UserStatus.RollCallValue == false);
            }

            if (rcHeader.StartDate.HasValue)
			{
                // The start date uses the short date pattern, and the time uses
                // Global.TimeEBFormat.
                started = "Started " + rcHeader.StartDate.Value.ToShortDateString() + " at " + rcHeader.StartDate.Value.ToString(Global.TimeEBFormat);
            }

            return $"ROLL CALL {rcHeader.RollCallNumber}, {started} \n {total} People, {present} Present, {notPresent} Not Present, {notYetSubmitted} Remaining";
		}

		/// <summary>
		/// Handles a lookup by contact, user ID or PIN. It reports on the status bar when no user
		/// matches, and needs at most one active header, throwing on more than one. With none, it
		/// creates one from DASettings.DefaultRollCallProfile or returns null if that is unset. It
		/// starts the header if needed, adds or updates each user's detail, and syncs local changes
		/// when anything was written.
		/// </summary>
		public static BDRollCallHeaders OpenRollCallProfile(int? contactSys = null, string userID = null, bool changeRollCallValue = false, bool? rollCallValue = null, string userPin = null)
		{
            BDRollCallDetails rollCallDetail;
            bool save = false;
            var statuses = DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(contactSys: contactSys, userID: userID, userPin: userPin));
            if (statuses.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(userID))
                    MainWindow.GetInstance.SetTextMessage($"Card Scanner - User ID {userID} is not found", GlobalData.NotPresentColor, messageType: StatusBarMessageType.BadgeSwipe);
                else if (!string.IsNullOrWhiteSpace(userPin))
					MainWindow.GetInstance.SetTextMessage($"Card Scanner - User PIN not found", GlobalData.NotPresentColor, messageType: StatusBarMessageType.BadgeSwipe);
				return null;
            }
            Trace.WriteLine($"[OpenRollCallProfile]: {statuses.FirstOrDefault().FormatFullName()} found.");

            // Active headers are read newest first. The count check below rejects more than one.
            var headers = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(DACommon.CurrentObject.DALocal.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, false, checkDateStarted: true, orderBy: "DateCreated DESC"));
            BDRollCallHeaders header = headers.FirstOrDefault();
            if (headers.Count > 1)
                throw new Exception("Multiple active roll calls found.");
			
			if (header is null)
			{

                Trace.WriteLine($"[OpenRollCallProfile]: No Active RollCall found. Creating a new roll call header.");

                if (DASettings.DefaultRollCallProfile is null)
					return null;
				// The new header's user list comes from the default profile.
				// CreateOrReconfigureRollCall already wrote and synced it, so save is set only so
				// that this call's own writes are sent later.
				header = CreateOrReconfigureRollCall(defaultRollCallProfile: DASettings.DefaultRollCallProfile);
				save = true;
			}

            // The first lookup against an unstarted roll call starts it by setting StartDate. That
            // timestamp is also used as DateUpdated.
            if (header.StartDate is null)
			{
                Trace.WriteLine($"[OpenRollCallProfile]: Starting roll call.");
                header.StartDate = header.DateUpdated = DateTime.Now;
                header.SyncRequired = true;
				if (header.UpdatedByUserSys <= 0)
					header.UpdatedByUserSys = DASettings.UserSys;
                DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(header), false);
				save = true;
            }
			
			if (!string.IsNullOrWhiteSpace(userID))
                MainWindow.GetInstance.SetTextMessage($"Card Scanner - {statuses.FirstOrDefault().FormatFullName()} with user ID {userID} is present", GlobalData.PresentColor, messageType: StatusBarMessageType.BadgeSwipe);
            else if (!string.IsNullOrWhiteSpace(userPin))
                MainWindow.GetInstance.SetTextMessage($"Card Scanner - {statuses.FirstOrDefault().FormatFullName()} is present", GlobalData.PresentColor, messageType: StatusBarMessageType.BadgeSwipe);

            // Only details with CurrentValue true are loaded. A user whose detail was switched off
            // by a reconfigure is therefore not matched and gets a new detail row.
            var details = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>(
                DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(null, header.RollCallHeaderSys, currentValue: true));

            if (details == null)
			{
                Trace.WriteLine($"[OpenRollCallProfile]: No RollCallDetails found for RollCallHeader {header.RollCallHeaderSys}.");
            }
            else
            {
                Trace.WriteLine($"[OpenRollCallProfile]: {details.Count} RollCallDetails found for RollCallHeader {header.RollCallHeaderSys}.");
            }

            // The status query can return several rows per user, so users are de-duplicated by
            // UserID. Details are still matched by ContactSys.
            var processedUsers = new List<string>();
            foreach (var user in statuses)
			{
				if (!processedUsers.Contains(user.UserID))
				{
					processedUsers.Add(user.UserID);

                    rollCallDetail = details.FirstOrDefault(x => x.ContactSys == user.ContactSys);

                    if (rollCallDetail is null)
                    {
                        Trace.WriteLine($"[OpenRollCallProfile]: No RollCallDetail found for ContactSys {user.ContactSys}. Adding user to roll call.");
                        // The new detail is appended after the loaded details. Its value and
                        // timestamp are set only when changeRollCallValue is true; otherwise it is
                        // added with no value recorded.
                        DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(
                            rollCallHeaderSys: header.RollCallHeaderSys, contactSys: user.ContactSys, currentValue: true, displayOrder: details.Count + 1, DateTime.Now, DateTime.Now, Guid.NewGuid(),
                            rollCallValue: changeRollCallValue ? rollCallValue : null,
                            timestamp: changeRollCallValue ? DateTime.Now : null, syncRequired: true, updateTimestampAndAttendance: changeRollCallValue, updateUserLastArrivalDate: false), false);
                        save = true;
                    }
                    else if (changeRollCallValue)
                    {
                        // An existing detail is rewritten only when changeRollCallValue is true.
                        // Otherwise the user is left as found.
                        Trace.WriteLine($"[OpenRollCallProfile]: RollCallDetail found: {rollCallDetail.RollCallDetailSys}.");
                        rollCallDetail.Timestamp = rollCallDetail.DateUpdated = DateTime.Now;
                        rollCallDetail.RollCallValue = rollCallValue;
                        rollCallDetail.SyncRequired = true;
                        DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.InsertUpdateRollCallDetailsQuery(rollCallDetail, true), false);
                        save = true;

                        if (rollCallValue.HasValue)
                        {
                            Trace.WriteLine($"[OpenRollCallProfile]: User's roll call value set to {rollCallValue.Value}.");
                        }
                        else
                        {
                            Trace.WriteLine($"[OpenRollCallProfile]: User's roll call value set to null.");
                        }
                    }

                    // Group and location moves apply only when the user is marked present, not for
                    // false or null.
                    if (changeRollCallValue && rollCallValue == true)
                    {
                        Trace.WriteLine($"[OpenRollCallProfile]: Updating groups and locations based on RollCall profile.");
                        UpdateUserGroupAccordingToDefaultRollCallView(user);
                    }
                }
			}

			// Only local changes are pushed, and only when this call wrote something.
			if (DASettings.EnableAutoSynch && save)
			{
                Trace.WriteLine($"[OpenRollCallProfile]: Sending local changes to Server.");
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
			}

			if (changeRollCallValue)
			{
                Trace.WriteLine($"[OpenRollCallProfile]: Refreshing Mini View.");
                MainWindow.GetInstance.RefreshRollCallMiniView();
			}

			return header;
		}

        /// <summary>
        /// Loads the user by contact id, then delegates. It does nothing for ids of 0 or less, or
        /// when both DASettings.SetGroupTo and SetLocationTo are off.
        /// </summary>
        public static void UpdateUserGroupAccordingToDefaultRollCallView(int contactSys)
        {
            if (contactSys <= 0 || (!DASettings.SetGroupTo && !DASettings.SetLocationTo)) return;

            UpdateUserGroupAccordingToDefaultRollCallView(DACommon.CurrentObject.DALocal.LoadSQL<BDUsersStatuses>(
                DACommon.CurrentObject.DALocal.GetUsersStatusesQuery(contactSys: contactSys))?.FirstOrDefault());
        }

        /// <summary>
        /// Group and location are applied independently, each by its own setting and each in its
        /// own ExecuteNonQuery call. A full sync follows when auto sync is on.
        /// </summary>
        public static void UpdateUserGroupAccordingToDefaultRollCallView(BDUsersStatuses user)
		{
            if (user is null || (!DASettings.SetGroupTo && !DASettings.SetLocationTo)) return;

            if (DASettings.SetGroupTo)
			{
				DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.UpdateUserGroupQuery(user.ContactSys, DASettings.SetGroupToGroupSys, true, true), false);
			}

			if (DASettings.SetLocationTo)
			{
				DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.UpdateUserLocationQuery(user.ContactSys, DASettings.SetLocationToLocationSys, true, true), false);
            }

			if (DASettings.EnableAutoSynch)
			{
				DACommon.CurrentObject.SyncEngine.SynchronizeAsync();
			}
        }

		/// <summary>
		/// Fills EBOfflineData.DefaultRollCallProfileValues from one batch of six queries. Table
		/// indexes follow the order the queries are added: 0 view, 1 filters, 2 user types, 3
		/// locations, 4 status types, 5 statuses. If the view is not found, the method returns
		/// after clearing the values.
		/// </summary>
		public static void FillDefaultRollCallProfileValues(Guid rollCallViewSys)
		{
            var queries = new List<string>();
            BDRollCallViews rcView = null;
            List<BDRollCallViewFilters> rcViewFilters = new List<BDRollCallViewFilters>();
            List<BDUserTypes> userTypes = new List<BDUserTypes>();
            List<BDLocation> locations = new List<BDLocation>();
			List<BDLocation> orgLocations = new List<BDLocation>();
            List<BDStatusTypes> statusTypes = new List<BDStatusTypes>();
			List<BDStatus> statuses = new List<BDStatus>();

			var tasks = new List<Task>();

            // Cleared before loading, so values from a previously loaded profile cannot remain
            // when this one differs or is missing.
            EBOfflineData.DefaultRollCallProfileValues.Clear(true);
            queries.Add(DACommon.CurrentObject.DALocal.GetRollCallViewsQuery(rollCallViewSys, null, null, true));
            queries.Add(DACommon.CurrentObject.DALocal.GetRollCallViewFiltersQuery(null, rollCallViewSys));
            queries.Add(DACommon.CurrentObject.DALocal.GetUserTypesQuery(healthCare: DASettings.HealthCare));
			queries.Add(DACommon.CurrentObject.DALocal.GetLocationsQuery());
            queries.Add(DACommon.CurrentObject.DALocal.GetStatusTypesQuery(entityVisibilityMode: 1));
            queries.Add(DACommon.CurrentObject.DALocal.GetStatusesQuery(entityVisibilityMode: 1));

            var ds = DACommon.CurrentObject.DALocal.LoadSQL(queries, true);
            try
            {
                if (ds != null && ds.Tables.Count > 0)
				{
					// Each task writes only its own captured variable. WaitAll below completes all
					// conversions before the DataSet is disposed and the results read.
					tasks.Add(Task.Factory.StartNew(() =>
                    {
                        rcView = ds.Tables[0].ToList<BDRollCallViews>().FirstOrDefault();
                    }));

                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        rcViewFilters = ds.Tables[1].ToList<BDRollCallViewFilters>();
                    }));

                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        userTypes = ds.Tables[2].ToList<BDUserTypes>();
                    }));

                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        locations = ds.Tables[3].ToList<BDLocation>();
                    }));

                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        // Organization locations come from the same locations table (index 3) as
                        // status locations. Only the filter type used in the join below tells them
                        // apart.
                        orgLocations = ds.Tables[3].ToList<BDLocation>();
                    }));

                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        statusTypes = ds.Tables[4].ToList<BDStatusTypes>();
                    }));
                    
					tasks.Add(Task.Factory.StartNew(() =>
                    {
                        statuses = ds.Tables[5].ToList<BDStatus>();
                    }));

                    Task.WaitAll(tasks.ToArray());
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }

			if (rcView is null) return;

            EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys = rcView.RollCallViewSys;
            EBOfflineData.DefaultRollCallProfileValues.ViewName = rcView.RollCallViewName;
            EBOfflineData.DefaultRollCallProfileValues.NumOfColumns = rcView.MaxNumOfColumns;
            EBOfflineData.DefaultRollCallProfileValues.ChangeGroup = rcView.AllowChangeGroupSys;
            // A non-positive group is stored as null.
            EBOfflineData.DefaultRollCallProfileValues.GroupSys = rcView.FilterGroupSys > 0 ? rcView.FilterGroupSys : null;
            EBOfflineData.DefaultRollCallProfileValues.SortOrder = rcView.SortOrderMode;
            if (rcView.FontSize.HasValue)
            {
                EBOfflineData.DefaultRollCallProfileValues.ViewFontSize = rcView.FontSize.Value;
            }
            if (!string.IsNullOrEmpty(rcView.FontColor))
            {
                EBOfflineData.DefaultRollCallProfileValues.FontColor = ConvertToColor(rcView.FontColor);
            }
            if (rcView.UserTypeBitLegendMode != UserTypeBitLegendModes.UNKNOWN && rcView.UserTypeBitLegendMode != UserTypeBitLegendModes.All)
            {
                // A user type is selected when all of its legend bits are inside the profile's
                // mode. UNKNOWN and All leave the list empty, which means all types.
                foreach (var u in userTypes.Where(x => (x.UserTypeBitLegendMode & rcView.UserTypeBitLegendMode) == x.UserTypeBitLegendMode))
                {
                    // For example, a profile mode of Staff|Visitor selects a type whose legend is
                    // Staff and skips one whose legend is Patient.
                    EBOfflineData.DefaultRollCallProfileValues.UserTypes.Add(new BDItem<int>() { Sys = u.UserTypeSys, Name = u.UserTypeName });
                }
            }

            // These are inner joins, so a filter whose entity id has no matching row in the lookup
            // table is dropped. Display names come from the lookup rows.
            EBOfflineData.DefaultRollCallProfileValues.StatusLocations.AddRange(rcViewFilters.Join(locations, x => x.EntitySys, y => y.LocationSys, (x, y) => new { x, y })
                .Where(c => c.x.RollCallFilterType == RollCallFilterTypes.StatusLocation).Select(c => new BDItem<int>() { Sys = c.x.EntitySys, Name = c.y.LocationName }));
            EBOfflineData.DefaultRollCallProfileValues.OrganizationLocations.AddRange(rcViewFilters.Join(orgLocations, x => x.EntitySys, y => y.LocationSys, (x, y) => new { x, y })
                .Where(c => c.x.RollCallFilterType == RollCallFilterTypes.UserLocation)
                .Select(c => new BDItem<int>() { Sys = c.x.EntitySys, Name = c.y.LocationName }));
            EBOfflineData.DefaultRollCallProfileValues.Statuses.AddRange(rcViewFilters.Join(statuses, x => x.EntitySys, y => y.StatusSys, (x, y) => new { x, y })
                .Where(c => c.x.RollCallFilterType == RollCallFilterTypes.Status).Select(c => new BDItem<int>() { Sys = c.x.EntitySys, Name = c.y.Status }));
            EBOfflineData.DefaultRollCallProfileValues.StatusTypes.AddRange(rcViewFilters.Join(statusTypes, x => x.EntitySys, y => y.StatusTypeSys, (x, y) => new { x, y })
                .Where(c => c.x.RollCallFilterType == RollCallFilterTypes.StatusType).Select(c => new BDItem<int>() { Sys = c.x.EntitySys, Name = c.y.StatusTypeName }));

            EBOfflineData.DefaultRollCallProfileValues.BuildBaseImage();
        }
				
		/// <summary>
		/// Validates the profile values and derives the user type legend mode. A new profile gets
		/// an id. If this profile is the last one used and an active roll call exists, the method
		/// decides whether to reconfigure it, which may need confirmation. It then writes the view
		/// and its filters in one batch and reconfigures. It returns false when the name is blank
		/// or the user declines.
		/// </summary>
		public static bool SaveDefaultRollCallProfile(ControlEventArgs currentControlEventArgs)
		{
			var userTypeBitLegendMode = UserTypeBitLegendModes.UNKNOWN;
			var rollCallAction = RollCallActions.None;
            List<BDRollCallHeaders> rcHeaders = null;
            var queries = new List<string>();
            #region Checks
            if (string.IsNullOrWhiteSpace(EBOfflineData.DefaultRollCallProfileValues.ViewName))
			{
                AdvMessageBox.Show("View name cannot be blank.", "Roll Call Profile", AdvMessageBoxIcon.Error);
				return false;
            }

			if (EBOfflineData.DefaultRollCallProfileValues.GroupSys <= 0)
			{
                EBOfflineData.DefaultRollCallProfileValues.GroupSys = null;
            }

            // ChangeGroup is true exactly when a positive group is set, because a null GroupSys
            // compares false.
            EBOfflineData.DefaultRollCallProfileValues.ChangeGroup = EBOfflineData.DefaultRollCallProfileValues.GroupSys > 0;
			if (EBOfflineData.DefaultRollCallProfileValues.ChangeGroup && !(EBOfflineData.DefaultRollCallProfileValues.GroupSys > 0))
			{
				AdvMessageBox.Show("You have to select a group because 'Change Group' is ON.", "Roll Call Profile", AdvMessageBoxIcon.Error);
				return false;
			}

			if (EBOfflineData.DefaultRollCallProfileValues.UserTypes.Count > 0)
			{
				foreach (BDItem<int> u in EBOfflineData.DefaultRollCallProfileValues.UserTypes)
				{
					// Each user type id maps to one legend flag: 1 Staff, 2 Visitor, 3 Patient.
					// Other ids add nothing. An empty selection means All.
					if (u.Sys == (int)UserTypes.Staff)
						userTypeBitLegendMode |= UserTypeBitLegendModes.Staff;
					else if (u.Sys == (int)UserTypes.Patient)
						userTypeBitLegendMode |= UserTypeBitLegendModes.Patient;
					else if (u.Sys == (int)UserTypes.Visitor)
						userTypeBitLegendMode |= UserTypeBitLegendModes.Visitor;
				}
			}
			else
			{
				// With no user types selected, the profile covers all of them.
				userTypeBitLegendMode = UserTypeBitLegendModes.All;
            }
            #endregion

            if (EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys is null)
            {
				// After this line RollCallViewSys is non-null, so the .Value calls below cannot
				// fail.
				EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys = Guid.NewGuid();
            }

			// A null LastUsedRollCallProfile never matches here, because RollCallViewSys was just
			// made non-null.
			if (DASettings.LastUsedRollCallProfile == EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys)
			{
				rcHeaders = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallHeaders>(
					DACommon.CurrentObject.DALocal.GetLastActiveRollCallHeadersQuery(null, null, null, null, null, new bool?(false), checkDateStarted: true, top: 1, orderBy: "DateCreated DESC"));
				if (rcHeaders.Count > 0)
				{
					// Saving from within the open roll call view reconfigures the roll call
					// without asking.
					if (rollCallAction == RollCallActions.None && currentControlEventArgs.HasParentView(Views.OpenRollCall))
					{
						rollCallAction = RollCallActions.ReconfigureActiveRollCalls;
					}

                    if (rollCallAction == RollCallActions.None)
                    {
                        var rcDetails = DACommon.CurrentObject.DALocal.LoadSQL<BDRollCallDetails>(
                                DACommon.CurrentObject.DALocal.GetRollCallDetailsQuery(null, rcHeaders.First().RollCallHeaderSys, currentValue: true));
                        // If no attendance has been recorded yet, no one's data would change, so
                        // reconfiguring needs no confirmation.
                        if (rcDetails.Count == 0 || rcDetails.All(x => x.RollCallValue is null))
                        {
                            rollCallAction = RollCallActions.ReconfigureActiveRollCalls;
                        }
                    }


                    if (rollCallAction == RollCallActions.None)
                    {
                        // Declining returns before anything is written.
                        MessageWindow mw = new MessageWindow(
						"Changing the default roll call profile requires to reconfigure the active roll call. Are you sure you want to reconfigure it?");

						if (mw.ShowDialog().GetValueOrDefault())
						{
							rollCallAction = RollCallActions.ReconfigureActiveRollCalls;
						}
						else
						{
							return false;
                        }
                    }
				}
            }

			// The color is stored as hex without "#". ConvertToColor adds it back when the profile
			// is loaded. The last argument is true only for FirstNameLastName sort order.
			queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallViewsQuery(DASettings.OrganizationSys, EBOfflineData.DefaultRollCallProfileValues.ViewName, DateTime.Now,
				DASettings.UserSys, DateTime.Now, DASettings.UserSys, EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys, EBOfflineData.DefaultRollCallProfileValues.ViewFontSize,
				EBOfflineData.DefaultRollCallProfileValues.FontColor.ToHexColor().Replace("#", ""), EBOfflineData.DefaultRollCallProfileValues.GroupSys, EBOfflineData.DefaultRollCallProfileValues.NumOfColumns,
				EBOfflineData.DefaultRollCallProfileValues.ChangeGroup, true, true, null, (int)userTypeBitLegendMode, false, EBOfflineData.DefaultRollCallProfileValues.SortOrder == UserNameSortOrderModes.FirstNameLastName));

			// Old filter rows are deleted before the new ones are inserted in the same batch. User
			// types are not filter rows here: they are stored as the legend mode in the view row.
			queries.Add(DACommon.CurrentObject.DALocal.DeleteRollCallViewFiltersQuery(null, EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys));

			foreach (var statusType in EBOfflineData.DefaultRollCallProfileValues.StatusTypes)
			{
                queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallViewFiltersQuery(EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys.Value, (int)RollCallFilterTypes.StatusType, statusType.Sys, Guid.NewGuid()));
            }

            foreach (var status in EBOfflineData.DefaultRollCallProfileValues.Statuses)
            {
				queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallViewFiltersQuery(EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys.Value, (int)RollCallFilterTypes.Status, status.Sys, Guid.NewGuid()));
            }

            foreach (var statusLocation in EBOfflineData.DefaultRollCallProfileValues.StatusLocations)
            {
                queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallViewFiltersQuery(EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys.Value, (int)RollCallFilterTypes.StatusLocation, statusLocation.Sys, Guid.NewGuid()));
            }

            foreach (var orgLocation in EBOfflineData.DefaultRollCallProfileValues.OrganizationLocations)
            {
                queries.Add(DACommon.CurrentObject.DALocal.InsertUpdateRollCallViewFiltersQuery(EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys.Value, (int)RollCallFilterTypes.UserLocation, orgLocation.Sys, Guid.NewGuid()));
            }

            // Written before reconfiguring, because CreateOrReconfigureRollCall reloads the view
            // and its filters from the local database and must see the new ones.
            DACommon.CurrentObject.DALocal.ExecuteNonQuery(queries, true);

			// Check if there are active roll calls to reconfigure
			if (rcHeaders != null && rcHeaders.Count > 0)
			{
				// RollCallActions.None leaves the active roll call as it is.
				switch (rollCallAction)
				{
					case RollCallActions.Complete:
						MarkRollCallsAsComplete(rcHeaders.ToArray());
						break;
					case RollCallActions.ReconfigureActiveRollCalls:
						foreach (BDRollCallHeaders rcHeader in rcHeaders)
						{
							// Passing the saved profile id makes the header's users and filters
							// follow the view just written, and records it as the last used
							// profile.
							CreateOrReconfigureRollCall(rcHeader.RollCallHeaderSys, EBOfflineData.DefaultRollCallProfileValues.RollCallViewSys);
						}
						break;
					case RollCallActions.StartFresh:
						DeleteRollCalls(rcHeaders.ToArray());
						break;
					case RollCallActions.Clear:
						ClearRollCalls(rcHeaders.ToArray());
						break;
				}
			}

            EBOfflineData.DefaultRollCallProfileValues.BuildBaseImage();

            return true;
        }

        /// <summary>
        /// Always gives left 4, top 4, right 1, bottom 4.
        /// </summary>
        public static Thickness GetGridCellMargin(bool forMiniView = false)
		{
			return new Thickness(4.0, 4.0, 1.0, 4.0);
		}

		/// <summary>
		/// A soft delete. Each header is set CurrentValue false and saved in the same batch as the
		/// query clearing its users' roll call status. Null entries are skipped. One
		/// local-to-server sync runs after all headers.
		/// </summary>
		public static void DeleteRollCalls(params BDRollCallHeaders[] rcHeaders)
		{
			if (rcHeaders is null || rcHeaders.Length == 0)
				return;

            foreach (BDRollCallHeaders rcHeader in rcHeaders)
            {
                if (rcHeader is not null)
                {
					rcHeader.CurrentValue = false;
                    rcHeader.SyncRequired = true;
					rcHeader.DateUpdated = DateTime.Now;
					if (rcHeader.UpdatedByUserSys <= 0)
					{
						rcHeader.UpdatedByUserSys = DASettings.UserSys;
					}
                    DACommon.CurrentObject.DALocal.ExecuteNonQuery(new List<string>() { DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(rcHeader), DACommon.CurrentObject.DALocal.ClearUsersRollCallStatusQuery(rcHeader.RollCallHeaderSys) }, false);
                    Trace.WriteLine("Roll Call " + rcHeader.RollCallNumber.ToString() + " (" + rcHeader.RollCallHeaderSys.ToString() + ") is deleted");
                }
            }

            if (DASettings.EnableAutoSynch)
			{
				DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
			}
        }

		/// <summary>
		/// Only the users' roll call status for each header is cleared; the header itself is not
		/// rewritten.
		/// </summary>
		public static void ClearRollCalls(params BDRollCallHeaders[] rcHeaders)
        {
            if (rcHeaders is null || rcHeaders.Length == 0)
                return;

            foreach (BDRollCallHeaders rcHeader in rcHeaders)
            {
                if (rcHeader is not null)
                {
                    DACommon.CurrentObject.DALocal.ExecuteNonQuery(DACommon.CurrentObject.DALocal.ClearUsersRollCallStatusQuery(rcHeader.RollCallHeaderSys), false);
                    Trace.WriteLine("Roll Call " + rcHeader.RollCallNumber.ToString() + " (" + rcHeader.RollCallHeaderSys.ToString() + ") is cleared");
                }
            }

            if (DASettings.EnableAutoSynch)
            {
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
            }
        }

        /// <summary>
        /// A header that was never started gets a StartDate as well as an EndDate, both from the
        /// current time, so a completed roll call always has both. Each header is saved together
        /// with clearing its users' roll call status.
        /// </summary>
        public static void MarkRollCallsAsComplete(params BDRollCallHeaders[] rcHeaders)
        {
            if (rcHeaders is null || rcHeaders.Length == 0)
                return;

            foreach (BDRollCallHeaders rcHeader in rcHeaders)
            {
                if (rcHeader is not null)
                {
					if (rcHeader.StartDate is null)
						rcHeader.StartDate = DateTime.Now;
                    rcHeader.SyncRequired = rcHeader.Completed = true;
					rcHeader.EndDate = rcHeader.DateUpdated = DateTime.Now;
					if (rcHeader.UpdatedByUserSys <= 0)
					{
						rcHeader.UpdatedByUserSys = DASettings.UserSys;
					}
                    DACommon.CurrentObject.DALocal.ExecuteNonQuery(new List<string>() { DACommon.CurrentObject.DALocal.InsertUpdateRollCallHeadersQuery(rcHeader), DACommon.CurrentObject.DALocal.ClearUsersRollCallStatusQuery(rcHeader.RollCallHeaderSys) }, false);
                    Trace.WriteLine("Roll Call " + rcHeader.RollCallNumber.ToString() + " (" + rcHeader.RollCallHeaderSys.ToString() + ") is marked as complete");
                }
            }

            if (DASettings.EnableAutoSynch)
            {
                DACommon.CurrentObject.SyncEngine.SynchronizeAsync(SyncEngineRunMode.LocalToServerOnly);
            }
        }
    }
}

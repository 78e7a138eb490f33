using System;
using System.Globalization;
using System.IO;

namespace GlobalLibrary
{
	/// <summary>Folders, display formats and query helpers shared by the program and its libraries</summary>
	public static class Global
	{
		/// <summary>The program's folder in the user's local application data folder</summary>
		public static string DataPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZenreVio"); }
		}

		/// <summary>The folder holding the users' pictures; a picture is looked up here by its file name</summary>
		public static string UserPicturesPath
		{
			get { return Path.Combine(DataPath, "UserPictures"); }
		}

		/// <summary>The folder holding the session log files</summary>
		public static string LogsPath
		{
			get { return Path.Combine(DataPath, "Logs"); }
		}

		/// <summary>The current culture's long time pattern without the seconds, for example "h:mm tt"</summary>
		public static string TimeEBFormat
		{
			get
			{
				DateTimeFormatInfo info = DateTimeFormatInfo.CurrentInfo;
				return info.LongTimePattern.Replace(info.TimeSeparator + "ss", "");
			}
		}

		/// <summary>The current culture's short date pattern followed by TimeEBFormat</summary>
		public static string DateTimeEBFormat
		{
			get { return DateTimeFormatInfo.CurrentInfo.ShortDatePattern + " " + TimeEBFormat; }
		}

		/// <summary>
		/// Returns the ORDER BY column list that sorts users by name in the given mode:
		/// "FirstName, LastName" for FirstNameLastName, otherwise (LastNameFirstName or None)
		/// "LastName, FirstName".
		/// </summary>
		public static string FormatUserNameSortOrderColumns(UserNameSortOrderModes mode)
		{
			switch (mode)
			{
				case UserNameSortOrderModes.FirstNameLastName:
					return "FirstName, LastName";
				default:
					return "LastName, FirstName";
			}
		}
	}
}

namespace GlobalLibrary
{
	/// <summary>Enumerates the different system reports</summary>
	public enum SystemReports
	{
		/// <summary>Unknown</summary>
		Unknown,
		/// <summary>Phone List</summary>
		PhoneList,
		/// <summary>Future Status Summary</summary>
		FutureStatusSummary,
		/// <summary>Group Audit</summary>
		GroupAudit,
		/// <summary>Customer Summary</summary>
		CustomerSummary,
		/// <summary>Visitor Activities Summary</summary>
		VisitorActivitiesSummary,
		/// <summary>Visitor Activities Detail</summary>
		VisitorActivitiesDetail,
		/// <summary>Patient Status</summary>
		PatientStatus,
		/// <summary>Patient Visits Summary</summary>
		PatientVisitsSummary,
		/// <summary>Patient Visits Detail</summary>
		PatientVisitsDetail,
		/// <summary>Roll Call</summary>
		RollCallDetail,
		/// <summary>IN/OUT History Summary</summary>
		InOutHistorySummary,
		/// <summary>Late Returning Summary</summary>
		LateReturningSummary,
		/// <summary>Start And End Time Summary</summary>
		StartAndEndTimeSummary,
		/// <summary>Time And Attendance Calendar</summary>
		TimeAndAttendanceCalendar,
		/// <summary>Time And Attendance Detail</summary>
		TimeAndAttendanceDetail,
		/// <summary>Daily Non-Usage Summary</summary>
		DailyNonUsageSummary,
		/// <summary>System Usage</summary>
		SystemUsage,
		/// <summary>Staff Late Arrival</summary>
		StaffLateArrival,
		/// <summary>Staff Leave Early</summary>
		StaffLeaveEarly
	}
}

using System;

namespace GlobalLibrary
{
	/// <summary>Is an enumerator that specifies the two modes of sorting full user names for display</summary>
	public enum UserNameSortOrderModes
	{
		/// <summary>Last name, first name orders</summary>
		LastNameFirstName,
		/// <summary>First name, last name order</summary>
		FirstNameLastName,
		/// <summary>No mode given; names are sorted last name first</summary>
		None
	}

	/// <summary>Is an enumerator that specifies the type of user.</summary>
	public enum UserTypes
	{
		/// <summary>Specifies that the user is staff</summary>
		Staff = 1,
		/// <summary>Specifies that the user is a visitor</summary>
		Visitor,
		/// <summary>Specifies that the user is a patient</summary>
		Patient
	}

	/// <summary>Is an enumerator that specifies the type of user display in bit format</summary>
	[Flags]
	public enum UserTypeBitLegendModes
	{
		/// <summary>Unknown type</summary>
		UNKNOWN = 0,
		/// <summary>Display the staff library</summary>
		Staff = 1,
		/// <summary>Display the visitor libary</summary>
		Visitor = 2,
		/// <summary>Display the patient library</summary>
		Patient = 4,
		/// <summary>Display all libaries</summary>
		All = (Staff | Visitor | Patient)
	}
}

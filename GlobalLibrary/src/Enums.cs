namespace GlobalLibrary
{
	/// <summary>How phone numbers are formatted for display</summary>
	public enum PhoneNumberFormats
	{
		/// <summary>Shown as stored</summary>
		None = 0,
		/// <summary>International numbers in the international format, local numbers in the national format</summary>
		Auto = 1,
		/// <summary>National format</summary>
		National = 2,
		/// <summary>E.164 format</summary>
		E164 = 3,
		/// <summary>International format</summary>
		International = 4,
		/// <summary>RFC 3966 (tel: URI) format</summary>
		RFC3966 = 5
	}

	/// <summary>The badge reader connected to a COM port</summary>
	public enum ComOptions
	{
		/// <summary>No reader</summary>
		None = 0,
		/// <summary>Magnetic strip reader</summary>
		MagReader = 1,
		/// <summary>Bioscript reader</summary>
		BIOScript = 2,
		/// <summary>pcProx or barcode reader</summary>
		PCProx = 3
	}

	/// <summary>The field a filter list shows</summary>
	public enum FilterFields
	{
		/// <summary>No field</summary>
		None = 0,
		/// <summary>Groups</summary>
		Group,
		/// <summary>Statuses</summary>
		Status,
		/// <summary>Status types</summary>
		StatusType,
		/// <summary>Organisation locations</summary>
		OrganizationLocation,
		/// <summary>Status locations</summary>
		StatusLocation,
		/// <summary>Roll call statuses</summary>
		RollCallStatus,
		/// <summary>User types</summary>
		UserType
	}

	/// <summary>The user field a custom column is mapped to</summary>
	public enum CustomColumnMappedColumn
	{
		/// <summary>Not mapped</summary>
		None = 0,
		/// <summary>General field 1 (the phone number)</summary>
		GeneralField1 = 1,
		/// <summary>Cell phone number</summary>
		Cell = 2
	}

	/// <summary>The type of value a custom column holds</summary>
	public enum SettingValueTypes
	{
		/// <summary>Text</summary>
		StringValue = 0
	}

	/// <summary>The format of a text value</summary>
	public enum StringDataFormats
	{
		/// <summary>Phone number</summary>
		PhoneNumber = 1
	}
}

using GlobalLibrary;
using HelperLibrary;

namespace DAEIOBoard.BasicData
{
    /// <summary>A group of users.</summary>
    public class BDGroup
    {
        public int GroupSys { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A location. The same table serves as status locations and as the users' own
    /// (organization) locations.
    /// </summary>
    public class BDLocation
    {
        public int LocationSys { get; set; }

        public string LocationName { get; set; }

        public override string ToString()
        {
            return LocationName;
        }
    }

    /// <summary>A status a user can be in.</summary>
    public class BDStatus
    {
        public int StatusSys { get; set; }

        /// <summary>The status name.</summary>
        public string Status { get; set; }

        public int StatusTypeSys { get; set; }

        /// <summary>Hex colour without "#".</summary>
        public string ColorCode { get; set; }

        /// <summary>False for a status that pickers do not offer.</summary>
        public bool Visible { get; set; }
    }

    /// <summary>A type of status.</summary>
    public class BDStatusTypes
    {
        public int StatusTypeSys { get; set; }

        public string StatusTypeName { get; set; }

        /// <summary>False for a status type that pickers do not offer.</summary>
        public bool Visible { get; set; }
    }

    /// <summary>A type of user.</summary>
    public class BDUserTypes
    {
        public int UserTypeSys { get; set; }

        public string UserTypeName { get; set; }

        /// <summary>The legend bits that stand for this type.</summary>
        public UserTypeBitLegendModes UserTypeBitLegendMode { get; set; }

        /// <summary>True for a type that exists only in health-care mode.</summary>
        public bool HealthCare { get; set; }

        /// <summary>True for the guest type, which is left out when guests are not shown.</summary>
        public bool Guest { get; set; }
    }

    /// <summary>A network input-relay module.</summary>
    public class BDDevices : IBasicData
    {
        public int DeviceSys { get; set; }

        public string DeviceName { get; set; }

        public string IPAddress { get; set; }

        public int Port { get; set; }

        int IBasicData.Sys
        {
            get { return DeviceSys; }
        }

        string IBasicData.Name
        {
            get { return DeviceName; }
        }
    }

    /// <summary>An input (relay) of an input-relay module.</summary>
    public class BDInput : IBasicData
    {
        /// <summary>The input number.</summary>
        public int Sys { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A custom column of the user records.</summary>
    public class BDCustomColumns
    {
        public int CustomColumnSys { get; set; }

        public bool IsSystem { get; set; }

        public CustomColumnMappedColumn MappedColumn { get; set; }

        public SettingValueTypes SettingValueType { get; set; }

        /// <summary>The format key; positive when a format is linked.</summary>
        public int DataTypeFormatSys { get; set; }

        public PhoneNumberFormats PhoneNumberFormat { get; set; }

        /// <summary>The linked format; set by the program, not stored.</summary>
        public BDDataTypeFormats DataTypeFormat { get; set; }
    }

    /// <summary>A format that a custom column can use.</summary>
    public class BDDataTypeFormats
    {
        public int DataTypeFormatSys { get; set; }

        public StringDataFormats StringDataFormat { get; set; }
    }

    /// <summary>A program version the server publishes for an interface.</summary>
    public class BDVersions
    {
        /// <summary>The interface; 8 is Emergency Mustering.</summary>
        public int InterfaceSys { get; set; }

        public string Name { get; set; }

        public PVersion RecommendedVersion { get; set; }

        public string VersionString { get; set; }

        /// <summary>Where the installer is downloaded from.</summary>
        public string HttpURL { get; set; }

        /// <summary>The installer's file name.</summary>
        public string FTPUpdateFileName { get; set; }
    }
}

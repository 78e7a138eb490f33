using System;
using System.IO;
using System.Runtime.CompilerServices;
using GlobalLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    /// <summary>
    /// The program's settings, kept in one JSON file (Settings.json) in DACommon.DataFolder. Every
    /// change is written to the file at once. A setting missing from the file has its default.
    /// OrganizationSys, UserSys, HealthCare, DefaultRollCallProfile, ServerTimeZoneOffSet and
    /// LastSynchDate are written by the sync engine from what the server returns.
    /// </summary>
    public static partial class DASettings
    {
        /// <summary>The settings file's name in the data folder.</summary>
        private const string SettingsFileName = "Settings.json";

        private static readonly object sync = new object();

        private static JObject values;

        /// <summary>FacialRecognitionIntegration is stored with its concrete type's name.</summary>
        private static readonly JsonSerializer typedSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects
        });

        private static string FilePath
        {
            get { return Path.Combine(DACommon.DataFolder, SettingsFileName); }
        }

        /// <summary>Drops the values in memory, so the next read loads the file again.</summary>
        internal static void Reload()
        {
            lock (sync)
            {
                values = null;
            }
        }

        private static JObject Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                }
                return values;
            }
        }

        /// <summary>The stored value, read with serializer when one is given.</summary>
        private static T Get<T>(T defaultValue, JsonSerializer serializer = null, [CallerMemberName] string name = null)
        {
            lock (sync)
            {
                JToken token = Values[name];
                if (token == null)
                    return defaultValue;
                if (token.Type == JTokenType.Null)
                    return default(T);
                return serializer == null ? token.ToObject<T>() : token.ToObject<T>(serializer);
            }
        }

        /// <summary>Stores the value, written with serializer when one is given, and saves the file.</summary>
        private static void Set<T>(T value, JsonSerializer serializer = null, [CallerMemberName] string name = null)
        {
            lock (sync)
            {
                if (value == null)
                    Values[name] = JValue.CreateNull();
                else
                    Values[name] = serializer == null ? JToken.FromObject(value) : JToken.FromObject(value, serializer);
                Save();
            }
        }

        private static void Save()
        {
            Directory.CreateDirectory(DACommon.DataFolder);
            File.WriteAllText(FilePath, Values.ToString(Formatting.Indented));
        }

        #region Web service and sync

        /// <summary>The server's base address, for example "http://server"; the service path is added by DAServer.</summary>
        public static string WebServiceAddress { get => Get(""); set => Set(value); }

        public static string AdminUserName { get => Get(""); set => Set(value); }

        public static string AdminPassword { get => Get(""); set => Set(value); }

        public static int OrganizationSys { get => Get(0); set => Set(value); }

        /// <summary>This kiosk's user on the server, recorded as the creator of what it writes.</summary>
        public static int UserSys { get => Get(0); set => Set(value); }

        public static bool HealthCare { get => Get(false); set => Set(value); }

        /// <summary>The server's time zone offset in minutes.</summary>
        public static int? ServerTimeZoneOffSet { get => Get<int?>(null); set => Set(value); }

        public static DateTime? LastSynchDate { get => Get<DateTime?>(null); set => Set(value); }

        public static bool EnableAutoSynch { get => Get(false); set => Set(value); }

        public static int AutoSynchPeriodInSeconds { get => Get(300); set => Set(value); }

        public static bool EnableBatchSync { get => Get(false); set => Set(value); }

        /// <summary>Rows per batch when EnableBatchSync is on: 25, 50, 100, 200, 300, 400, 500, 1000 or 1300.</summary>
        public static int BatchSize { get => Get(25); set => Set(value); }

        /// <summary>Seconds between reconnect attempts while disconnected.</summary>
        public static int ConnectionCheckPeriod { get => Get(10); set => Set(value); }

        public static bool Disconnected { get => Get(false); set => Set(value); }

        public static bool EnableAutoUpdate { get => Get(false); set => Set(value); }

        public static int AutoUpdateInactivityTimeInMilliseconds { get => Get(60000); set => Set(value); }

        /// <summary>The program version whose database upgrade last completed; empty before the first one.</summary>
        public static string LocalDBVersion { get => Get(""); set => Set(value); }

        #endregion

        #region Roll call and status board

        /// <summary>The default roll call profile (RollCallViewSys); null for none.</summary>
        public static Guid? DefaultRollCallProfile { get => Get<Guid?>(null); set => Set(value); }

        /// <summary>The profile the last roll call was made from; null for custom values.</summary>
        public static Guid? LastUsedRollCallProfile { get => Get<Guid?>(null); set => Set(value); }

        public static bool PromptUserOnRollCallStartUp { get => Get(false); set => Set(value); }

        public static bool RollCallHideMustered { get => Get(false); set => Set(value); }

        public static bool RollCallGroupByMustered { get => Get(false); set => Set(value); }

        public static bool ShowGuests { get => Get(true); set => Set(value); }

        public static bool SetGroupTo { get => Get(false); set => Set(value); }

        public static int SetGroupToGroupSys { get => Get(0); set => Set(value); }

        public static bool SetLocationTo { get => Get(false); set => Set(value); }

        public static int SetLocationToLocationSys { get => Get(0); set => Set(value); }

        public static bool MiniView { get => Get(false); set => Set(value); }

        /// <summary>1 to 10.</summary>
        public static int NumOfColumnsInMiniView { get => Get(3); set => Set(value); }

        /// <summary>1 to 72.</summary>
        public static int StatusBoardFontSize { get => Get(12); set => Set(value); }

        public static bool ShowStatusColor { get => Get(false); set => Set(value); }

        #endregion

        #region Program

        public static bool EnableLog { get => Get(true); set => Set(value); }

        public static bool ShowTitleBar { get => Get(true); set => Set(value); }

        public static bool ShowOpenKioskButton { get => Get(false); set => Set(value); }

        public static bool EnableTouchScreenKeyboard { get => Get(true); set => Set(value); }

        public static bool RequireSettingsAdminPassword { get => Get(false); set => Set(value); }

        public static string SettingsAdminPassword { get => Get(""); set => Set(value); }

        public static bool ValidateUserLoginAgainstUserPINOnly { get => Get(false); set => Set(value); }

        #endregion

        #region Badge readers

        public static ComOptions Com1Option { get => Get(ComOptions.None); set => Set(value); }

        public static string Com1Port { get => Get(""); set => Set(value); }

        /// <summary>0 is automatic.</summary>
        public static int Com1Baud { get => Get(0); set => Set(value); }

        /// <summary>The reader's PNPDeviceID; empty when none is recorded.</summary>
        public static string Com1HID { get => Get(""); set => Set(value); }

        public static ComOptions Com2Option { get => Get(ComOptions.None); set => Set(value); }

        public static string Com2Port { get => Get(""); set => Set(value); }

        /// <summary>0 is automatic.</summary>
        public static int Com2Baud { get => Get(0); set => Set(value); }

        /// <summary>The reader's PNPDeviceID; empty when none is recorded.</summary>
        public static string Com2HID { get => Get(""); set => Set(value); }

        public static bool RemoveLeadingDigits { get => Get(false); set => Set(value); }

        public static bool EnableHPTabletCardReader { get => Get(false); set => Set(value); }

        #endregion

        #region Input-relay module and lock

        /// <summary>The selected device's DeviceSys; -1 for none.</summary>
        public static int InputSelectedModule { get => Get(-1); set => Set(value); }

        public static string InputSelectedDeviceName { get => Get(""); set => Set(value); }

        public static string InputSelectedDeviceIpAddress { get => Get(""); set => Set(value); }

        /// <summary>-1 for none.</summary>
        public static int InputSelectedPort { get => Get(-1); set => Set(value); }

        /// <summary>The relay input number; -1 for none.</summary>
        public static int InputModuleSelectedInput { get => Get(-1); set => Set(value); }

        public static bool InputDisableMustering { get => Get(false); set => Set(value); }

        public static bool InputDisableBadgeMustering { get => Get(false); set => Set(value); }

        public static bool InputEnableLockMessage { get => Get(false); set => Set(value); }

        public static string InputLockMessage { get => Get(""); set => Set(value); }

        /// <summary>Held for this run only, not in the file: the program starts unlocked.</summary>
        public static bool InputLocked { get; set; }

        #endregion

        #region Camera, face and barcode recognition

        /// <summary>The camera's position in the camera list; -1 for none.</summary>
        public static int DefaultCamera { get => Get(0); set => Set(value); }

        public static bool RememberLastUsed { get => Get(false); set => Set(value); }

        public static bool ShowCameraToggleInPip { get => Get(false); set => Set(value); }

        /// <summary>Null turns barcode recognition off.</summary>
        public static BarcodeSetting BarcodeSetting { get => Get<BarcodeSetting>(null); set => Set(value); }

        /// <summary>The face recognition service's settings, stored with their concrete type; null turns it off.</summary>
        public static IntegrationSetting FacialRecognitionIntegration { get => Get<IntegrationSetting>(null, typedSerializer); set => Set(value, typedSerializer); }

        #endregion
    }
}

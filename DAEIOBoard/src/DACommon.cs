using System;
using GlobalLibrary;

namespace DAEIOBoard
{
    /// <summary>The data access objects the program shares: the local database, the server and the sync engine.</summary>
    public partial class DACommon
    {
        private static readonly Lazy<DACommon> currentObject = new Lazy<DACommon>(() => new DACommon());

        private static string dataFolder = Global.DataPath;

        private DACommon()
        {
            DALocal = new DALocal(null);
            DAServer = new DAServer();
            SyncEngine = new SyncEngine();
        }

        /// <summary>The one shared instance.</summary>
        public static DACommon CurrentObject
        {
            get { return currentObject.Value; }
        }

        /// <summary>
        /// The folder that holds the settings file and the local database: by default the
        /// program's folder in the user's local application data folder. Setting it makes
        /// DASettings read its file again from the new folder.
        /// </summary>
        public static string DataFolder
        {
            get { return dataFolder; }
            set
            {
                dataFolder = value;
                DASettings.Reload();
            }
        }

        public DALocal DALocal { get; }

        public DAServer DAServer { get; }

        public SyncEngine SyncEngine { get; }
    }
}

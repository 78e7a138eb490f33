/*
 * Holds process-wide session state: four filter and roll-call profile value objects created once
 * when the class is first used, and the trace listener that writes the session log. The getters
 * always return those same instances, so callers share and change them rather than replace them.
 * InitLog sets up the log file on its first call and afterwards only switches logging on or off.
 */
using DAEIOBoard.BasicData;
using ZenreVio.Classes;
using GlobalLibrary;
using HelperLibrary;
using System;
using System.Diagnostics;
using System.IO;


namespace ZenreVio
{
    public static class EBOfflineData
    {
        /// <summary>
        /// Created by the first InitLog call and kept for the life of the process; null until then.
        /// </summary>
        private static TextLogWriterTraceListener traceListener = null;

        private static StatusBoardFilterValues statusBoardFilterValues = new StatusBoardFilterValues();
        private static StatusBoardFilterValues rollCallUsersListFilterValues = new StatusBoardFilterValues();
        private static CustomRollCallProfileValues customRollCallConfigurationValues = new CustomRollCallProfileValues();
        private static DefaultRollCallProfileValues defaultRollCallConfigurationValues = new DefaultRollCallProfileValues();
        
        public static StatusBoardFilterValues StatusBoardFilterValues
        {
            get { return statusBoardFilterValues; }
        }

        public static StatusBoardFilterValues RollCallUsersListFilterValues
        {
            get { return rollCallUsersListFilterValues; }
        }
        public static CustomRollCallProfileValues CustomRollCallProfileValues
        {
            get { return customRollCallConfigurationValues; }
        }

        public static DefaultRollCallProfileValues DefaultRollCallProfileValues
        {
            get { return defaultRollCallConfigurationValues; }
        }

        /// <summary>
        /// Unlike the other members, any caller can replace this value, and it starts as null.
        /// </summary>
        public static BDItem<int> StatusBoardByGroup { get; set; }

        /// <summary>
        /// The defaults allow 50 * 1024 * 1024 = 52,428,800 bytes per file and 5 pieces. The size
        /// and piece count take effect only on the call that creates the listener; later calls
        /// change Enabled alone.
        /// </summary>
        public static void InitLog(bool enabled = true,
                              long maxLogFileSize = 50 * 1024 * 1024,
                              long maxLogFilePieces = 5)
        {
            try
            {
                var folder = Global.LogsPath;
                if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                if (traceListener == null)
                {
                    traceListener = new TextLogWriterTraceListener(Path.Combine(folder, "EBOfflineSession.log"), Process.GetCurrentProcess().ProcessName);
                    traceListener.TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId | TraceOptions.Callstack;
                    traceListener.MaxFileSize = maxLogFileSize;
                    traceListener.PiecesCount = maxLogFilePieces;

                    traceListener.Enabled = enabled;
                    traceListener.IsAttachedToTraceListeners = true;

                    // AutoFlush makes every Trace.WriteLine reach the log file at once.
                    Trace.AutoFlush = true;
                    Trace.WriteLine(String.Format("************** Set Working File '{0}' with max size= {1} **************",
                         traceListener.FileName, traceListener.MaxFileSize));
                    Trace.WriteLine (String.Format("[Version]: Sytaria Emergency Mustering Version: {0}",
                          System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4)));
                }

                // The stop notice is written before Enabled is cleared, so it still reaches the
                // log.
                if (!enabled) Trace.WriteLine("************** Trace Listener Stopped **************");
                traceListener.Enabled = enabled;
            }
            catch (Exception ex)
            {
                // Failures, such as a logs folder that cannot be created, are shown as a warning
                // and not rethrown, so the caller carries on without a file log.
                AdvMessageBox.Show(ex, "Warning", AdvMessageBoxIcon.Warning);
            }
        }

    }
}

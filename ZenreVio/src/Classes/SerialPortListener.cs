/*
 * Listens to up to two card-reader serial ports through a DACom instance. Received user IDs become
 * roll-call profile openings, and port log text becomes trace lines and status-bar messages. Init
 * finds each port's COM name from its saved PNP hardware ID, or learns the ID from a saved COM
 * name, then opens the ports and arms two static WMI watchers. When a watcher reports a device
 * arrival or a power resume, Device_EventArrived runs Init again so a reattached reader is
 * reopened. Port names, IDs and options all live in DASettings, which Init both reads and writes.
 */
using DAEIOBoard;
using ZenreVio.Classes;
using HelperLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows;


namespace ZenreVio.Classes
{
    public class SerialPortListener : IDisposable {
        /// <summary>
        /// Owns both physical ports. Every open, close and event subscription goes through it, and
        /// Dispose disposes it.
        /// </summary>
        private SerialPortLibrary.DACom coms;
        /// <summary>
        /// Raised from coms_DataReceived when handling one received user ID throws; the argument
        /// carries that entry's accumulated message text, and with no handler attached the error is
        /// only traced.
        /// </summary>
        public event EventHandler<SerialPortLibrary.SerialPortListenerEventArgs> UnhandledError;

        public SerialPortListener()
        {
            // Handlers are wired once here, so Init can close and reopen the ports repeatedly
            // without subscribing to DACom again.
            coms = new SerialPortLibrary.DACom();
            coms.DataReceived += new EventHandler<SerialPortLibrary.EBSerialDataReceivedEventArgs>(coms_DataReceived);
            coms.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(Com_ErrorReceived);
            coms.LogChanged += new EventHandler<SerialPortLibrary.EBSerialLogEventArgs>(Com_LogChanged);
        }

        public void Init()
        {
            // Without a web service address and an admin user the listener stays idle: no port is
            // opened and the device watchers are not armed.
            if (string.IsNullOrWhiteSpace(DASettings.WebServiceAddress)
             || string.IsNullOrWhiteSpace(DASettings.AdminUserName))
                return;

            coms.SerialStripLeadingDigit = DASettings.RemoveLeadingDigits;

            // The port list is taken once and reused for both the COM1 and the COM2 lookups.
            var ports = SerialPortLibrary.EBSerialPort.SerialPortDetails.Get();
            coms.Close(true, true); // close every time to reset device
            // With a saved hardware ID, the COM name is looked up from it, so a reader that
            // returns under another COM number is still found. If no device matches, whatever
            // Com1Port was saved before is opened.
            if (!(string.IsNullOrWhiteSpace(DASettings.Com1HID)) && ports.Count > 0)
            {
                string comName;
                string pnp;
                foreach (var device in ports)
                {
                    comName = pnp = ""; 
                   
                    var nameVal = device["Name"].ToString();
                    // Only entries whose Name contains "(COM" are considered, because GetComName
                    // needs that marker to cut out the port name.
                    if (!string.IsNullOrEmpty(nameVal) && nameVal.Contains("(COM"))
                    {
                        comName = GetComName(nameVal);
                        var pnpVal = device["PNPDeviceID"].ToString();
                        if (!string.IsNullOrEmpty(pnpVal))
                        {
                            pnp = pnpVal;
                        }

                        // Excluding Com2Port keeps both logical ports from being bound to the same
                        // physical device.
                        if (pnp == DASettings.Com1HID && comName != DASettings.Com2Port)
                        {
                             DASettings.Com1Port = comName;

                            var descVal = device["Description"].ToString();
                            Console.WriteLine("COM1 Init: [" + comName + "]: " + nameVal + ".  " + descVal + " | HID: " + pnp);
                            break;
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(DASettings.Com1Port))
                {
                    coms.InitializeCom1Port(DASettings.Com1Port, DASettings.Com1Option, DASettings.Com1Baud);
                }
            }
            else if (!string.IsNullOrWhiteSpace(DASettings.Com1Port))
            {
                coms.InitializeCom1Port(DASettings.Com1Port, DASettings.Com1Option, DASettings.Com1Baud);
                DASettings.Com1HID = GetHardwareID(DASettings.Com1Port);
            }


            // COM2 is resolved after COM1, so the comparison with Com1Port uses the name just
            // assigned; otherwise the steps mirror COM1.
            if (!string.IsNullOrWhiteSpace(DASettings.Com2HID) && ports.Count > 0)
            {
                string comName;
                string pnp;
                foreach (var device in ports)
                {
                    comName = pnp = "";
                 
                    var nameVal = device["Name"].ToString();
                    if (!string.IsNullOrWhiteSpace(nameVal) && nameVal.Contains("(COM"))
                    {
                        comName = GetComName(nameVal);
                        var pnpVal = device["PNPDeviceID"].ToString();
                        if (!string.IsNullOrWhiteSpace(pnpVal))
                        {
                            pnp = pnpVal;
                        }

                        if (pnp == DASettings.Com2HID && comName != DASettings.Com1Port)
                        {
                            DASettings.Com2Port = comName;

                            var descVal = device["Description"].ToString();
                            Console.WriteLine("COM2 Init: [" + comName + "]: " + nameVal + ".  " + descVal + " | HID: " + pnp);
                            break;

                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(DASettings.Com2Port))
                {
                   
                    coms.InitializeCom2Port(DASettings.Com2Port, DASettings.Com2Option, DASettings.Com2Baud);
                    
                }
            }
            else if (!string.IsNullOrWhiteSpace(DASettings.Com2Port))
            {
                coms.InitializeCom2Port(DASettings.Com2Port, DASettings.Com2Option, DASettings.Com2Baud);
                DASettings.Com2HID = GetHardwareID(DASettings.Com2Port);
            }

            // Detaching first keeps repeated Init calls, including those from Device_EventArrived,
            // from attaching the handler more than once to the static watchers.
            deviceCreation.EventArrived -= Device_EventArrived;
            devicePowerStateResumed.EventArrived -= Device_EventArrived;
            // The watchers are armed only when at least one port actually opened; watchers started
            // by an earlier call are not stopped here.
            if (coms.Com1?.IsOpen == true || coms.Com2?.IsOpen == true)
            {
                
                deviceCreation.EventArrived += new EventArrivedEventHandler(Device_EventArrived);
                devicePowerStateResumed.EventArrived += new EventArrivedEventHandler(Device_EventArrived);
                deviceCreation.Start();
                devicePowerStateResumed.Start();
            }
        }

        /// <summary>
        /// Closes both ports without disposing DACom, so Init can reopen them later.
        /// </summary>
        public void CloseComs()
        {
            coms.Close(true, true);
        }

        /// <summary>
        /// Traces every log entry from DACom and mirrors selected ones to the status bar, each cut
        /// to at most 75 characters; a 200-character message shows as its first 75.
        /// </summary>
        void Com_LogChanged(object sender, SerialPortLibrary.EBSerialLogEventArgs e)
        {
            // Log entries without a port are dropped, not even traced.
            if (e.Com == null) return;

            Trace.WriteLine(String.Format("[Com LogChanged]: PortName= {0}, BaudRate= {1}, ComRawData= {2}, ComDataHex= {3}, Message= {4}",
               e.Com.PortName, e.Com.BaudRate, e.ComRawData, e.ComDataHex, e.Message));

            // Display all errors
            if (e.Message.Contains("WinIOError") || e.Message.Contains("The semaphore timeout period has expired."))
                MainWindow.GetInstance.SetTextMessage($"{e.Com.PortName}: {e.Message.Substring(0, Math.Min(75, e.Message.Length))}",
                                          System.Windows.Media.Colors.Red,messageType:StatusBarMessageType.Other);
            // Any message containing "Exception" is shown in red, whichever port it came from.
            if (e.Message.Contains("Exception") && !string.IsNullOrEmpty(DASettings.Com1Port) && DASettings.Com1Port.Contains(e.Com.PortName))
                MainWindow.GetInstance.SetTextMessage($"{e.Com.PortName}: {e.Message.Substring(0, Math.Min(75, e.Message.Length))}",
                                         System.Windows.Media.Colors.Red, messageType: StatusBarMessageType.Other);
            else if(e.Message.Contains("Exception"))
                MainWindow.GetInstance.SetTextMessage($"{e.Com.PortName}: {e.Message.Substring(0, Math.Min(75, e.Message.Length))}",
                                        System.Windows.Media.Colors.Red, messageType: StatusBarMessageType.Other);
            
            // Plain log text is shown only inside the auto-sync window. With LastSynchDate at
            // 10:00:00 and AutoSynchPeriodInSeconds of 60, messages appear until 10:01:00 and are
            // only traced after that; with no sync time they are never shown.
            if (DASettings.LastSynchDate.HasValue)
            {
                if (DASettings.LastSynchDate.Value.AddSeconds(DASettings.AutoSynchPeriodInSeconds) > DateTime.Now)
                   // Display log message
                    MainWindow.GetInstance.SetTextMessage($"{e.Com.PortName}: {e.Message.Substring(0, Math.Min(75, e.Message.Length))}",
                                        messageType: StatusBarMessageType.Other);

            }
        }
        /// <summary>
        /// Serial line errors are only traced, with port details when the sender is an
        /// EBSerialPort.
        /// </summary>
        void Com_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            var com = sender as SerialPortLibrary.EBSerialPort;
            if (com != null)
                Trace.WriteLine(String.Format("[Com ErrorReceived]: PortName= {0}, BaudRate= {1}, EventType={2}",
                    com.PortName, com.BaudRate, e.EventType));
            else
                Trace.WriteLine(String.Format("[Com ErrorReceived]: EventType={0}", e.EventType));
        }

        /// <summary>
        /// Handles one DACom read, which may carry several user IDs. Each is joined with any
        /// partial input cached on the port, then opened as a roll-call profile on the UI thread.
        /// </summary>
        void coms_DataReceived(object sender, SerialPortLibrary.EBSerialDataReceivedEventArgs e)
        {
            // Scans are dropped silently only when input is locked and badge mustering is
            // disabled; a lock alone does not block them.
            if (DASettings.InputLocked) { 

                if (DASettings.InputDisableBadgeMustering) return;
            }

            if (e.UserID == null) return;

            // One-based position of the current entry, used in trace lines and in the multiple-ID
            // note.
            int entryNumber = 1;
            Trace.WriteLine(String.Format("[DataReceived]: UserId List Count= {0}, StatusSys= {1}", e.UserID.Length, e.StatusSys));
            // if it's com , just output the log.
            if (e.Com != null)
                Trace.WriteLine(String.Format("[DataReceived]: PortName= {0}, ComOption={1}, BaudRate= {2}, ComDataHex= {3}",
                    e.Com.PortName, e.Com.ComOption, e.Com.BaudRate, e.ComDataHex));

            if (e.Error != null)
                Trace.WriteLine(String.Format("[Error]: Error Message={0}", e.Error));



            // The status-bar summary uses trimmed, non-blank entries, while the loop below works
            // on the raw entries so their trailing carriage return can still be checked.
            var UserIDList = e.UserID.Where(x => !String.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToList();
            if (UserIDList.Count == 0)
               MainWindow.GetInstance.SetTextMessage(String.Format("Card Scanner - could not parse {0}'s received data to get the user Id",
                                                 (e.Com as System.IO.Ports.SerialPort)?.PortName), 
                                                 System.Windows.Media.Colors.Yellow, messageType: StatusBarMessageType.Other);
            else
                MainWindow.GetInstance.SetTextMessage("Card Scanner - User ID: " + UserIDList.ToString(", "),
                                                messageType: StatusBarMessageType.Other);


            // An entry is complete only when it ends with a carriage return; a partial one is kept
            // in the port's Cache and put in front of the next entry. Example: "1234" is cached,
            // then "56\r" becomes "123456\r" and is opened as "123456".
            foreach (var rawUserID in e.UserID)
            {
                var userID = rawUserID;
                var strMsg = string.Empty;
                try
                {
                    Trace.WriteLine(String.Format("[{0}/{1}] Raw UserID= '{2}'", entryNumber, e.UserID.Length, rawUserID));
                   
                    if (e.UserID.Length > 1)
                        strMsg += String.Format("UserID {0}/{1}, multiple UserIDs are found\r\n\r\n", entryNumber, e.UserID.Length);
                    if (e.Com != null)
                    {
                        // The cache is consumed before the checks below, so it is cleared even if
                        // this entry turns out blank.
                        userID = String.Format("{0}{1}", e.Com.Cache, userID);
                        e.Com.Cache = null;
                    }
                    // An entry made only of carriage returns, question marks and whitespace, such
                    // as "??\r", is ignored.
                    if (userID.Replace("\r", String.Empty).Replace("?", String.Empty).Trim().Length == 0)
                        strMsg += String.Format("UserID '{0}' is ignored.\r\n\r\n", userID);
                    else
                        if (!userID.EndsWith("\r"))
                        {
                            if (e.Com != null)
                                e.Com.Cache = userID;
                            strMsg += String.Format("UserID '{0}' is truncated, it will be concatenated to the next input.\r\n\r\n", userID);
                        }
                        else
                        {
                            userID = userID.Replace("\r", String.Empty).Replace("?", String.Empty);
                            Trace.WriteLine(String.Format("[{0}/{1}] UserID= '{2}'", entryNumber, e.UserID.Length, userID));

                            // Dispatcher.Invoke runs the profile opening on the UI thread and
                            // waits for it, so the entries of one read are handled in order.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // With PIN-only validation the ID is passed as userPin; otherwise
                                // it goes in the second positional argument.
                                if (DASettings.ValidateUserLoginAgainstUserPINOnly)
                                    Functions.OpenRollCallProfile(userPin: userID, changeRollCallValue: true, rollCallValue: true);
                                else
                                    Functions.OpenRollCallProfile(null, userID, true, true);
                            });
                        }
                }
                catch (Exception ex)
                {
                    // A failure is reported for this entry only; the loop goes on with the next
                    // one.
                    strMsg += AdvMessageBox.PrintExceptionRec(ex) + "\r\n\r\n";
                    if (UnhandledError != null)
                        UnhandledError(this, new SerialPortLibrary.SerialPortListenerEventArgs(SerialPortLibrary.SourceUIType.Input, null, strMsg));

                }


                // The notes gathered for this entry are traced whether or not it succeeded.
                Trace.WriteLine(strMsg);
                entryNumber++;
            }


           
        }
        /// <summary>
        /// Static, so every SerialPortListener instance shares these watchers. WITHIN 2 makes WMI
        /// poll for matching events every 2 seconds, and EventType 2 selects device-arrival events.
        /// </summary>
        private static WqlEventQuery deviceArrivalQuery = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WITHIN 2 WHERE EventType = 2");
        /// <summary>
        /// EventType 7 and 18 are the resume-from-suspend events of Win32_PowerManagementEvent.
        /// </summary>
        private static WqlEventQuery devicePowerStateQuery = new WqlEventQuery("SELECT * FROM Win32_PowerManagementEvent WITHIN 2 WHERE EventType = 7 OR EventType =18");
        private static ManagementEventWatcher deviceCreation = new ManagementEventWatcher(deviceArrivalQuery);
        private static ManagementEventWatcher devicePowerStateResumed = new ManagementEventWatcher(devicePowerStateQuery);
        /// <summary>
        /// Runs on a WMI thread after a device arrives or the system resumes. The raising watcher
        /// is stopped so more events do not re-enter while ports are checked, and it is started
        /// again before the method returns normally.
        /// </summary>
        private void Device_EventArrived(object sender, EventArrivedEventArgs e)
        {
            (sender as ManagementEventWatcher).Stop();

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity " +
                "WHERE PNPClass = 'Ports' " +
                "AND Status <> 'Error' " +
                "AND Status <> 'Degraded'");
            if (searcher != null)
            {
                using System.Management.ManagementObjectCollection commPorts = searcher.Get();
                // If no healthy port is present yet, Init is skipped and the watcher waits for the
                // next event. Otherwise Init runs again only when at least one port has a
                // ComOption other than None.
                if (commPorts.Count == 0)
                {
                    Trace.WriteLine(string.Format("Device Count: 0 {0}", 0), commPorts.ToString());
                    (sender as ManagementEventWatcher).Start();
                    return;
                }
                else
                    if ((coms.Com1 != null && coms.Com1.ComOption != GlobalLibrary.ComOptions.None) ||
                        (coms.Com2 != null && coms.Com2.ComOption != GlobalLibrary.ComOptions.None))
                    Init();
            }
            else
            {
                MainWindow.GetInstance.SetTextMessage(string.Format("USB Event Recieved - No Serial Ports Available. Reattach the Reader. "),
                                                                    color: System.Windows.Media.Colors.Red,messageType:StatusBarMessageType.Other);
            }
            (sender as ManagementEventWatcher).Start();
        }
        /// <summary>
        /// Return the COM Name : Example : COM5 Serial Port (COM5) -- could be any chars
        /// </summary>
        private string GetComName(string serialName)
        {
            // Example: for "USB Serial Port (COM12)" start is the index of "(", end stops at ")",
            // and after skipping the "(" the result is "COM12".
            var start = serialName.IndexOf("(COM");
            var end = start + 4;  //"(COM" text
            // Scanning starts right after "(COM" and stops at the first character that is neither
            // a letter nor a digit, or at the end of the string.
            for (; end < serialName.Length; end++)
            {
                // Return everthing after COM (COM5) // -- although assuming 1 to 999 devices
                if (!Char.IsLetterOrDigit(serialName[end]))
                    break;
            }
            start++;    // bypass first "("
            return serialName.Substring(start, end - start);
        }

        /// <summary>
        /// Returns an empty string when no present serial port has that name.
        /// </summary>
        private string GetHardwareID(string comPortName)
        {
            // Matches by the name GetComName extracts, so "COM5" matches "USB Serial Port (COM5)"
            // but not a port named "COM50".
            string comName;
            string pnp = "";
            if (SerialPortLibrary.EBSerialPort.SerialPortDetails.Get().Count == 0)
                return pnp;
            foreach (var port in SerialPortLibrary.EBSerialPort.SerialPortDetails.Get())
            {
                // Cleared for each device so a value from the previous device never carries over.
                comName = pnp = "";
                var nameVal = port["Name"].ToString();
                if (!string.IsNullOrEmpty(nameVal))
                    comName = GetComName(nameVal);
                var pnpVal = port["PNPDeviceID"].ToString();
                if (!string.IsNullOrEmpty(pnpVal))
                {
                    pnp = pnpVal;
                    Trace.WriteLine("Device ID: " + pnp.ToString());
                }
                var descVal = port["Description"].ToString();
                Trace.WriteLine("Device: " + comName + "; " + pnp + "; " + descVal);
                // The first port whose name matches wins; its PNPDeviceID is returned, or "" if it
                // had none.
                if (comPortName == comName)
                    return pnp;
            }

            return "";
        }

        /// <summary>
        /// Doubles each backslash and escapes single quotes so the value can sit inside a quoted
        /// WQL literal.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Reset any failed connection, such as USB Removed
        /// </summary>
        private void ResetDegradedPorts(string hid ="" )
        { 
            // The search and any Init calls run on the UI thread through Dispatcher.Invoke, which
            // blocks the caller until they finish.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    System.Management.ManagementObjectSearcher searcher;

                    var selectClause = "SELECT * FROM Win32_PnPEntity WHERE ";
                    
                    // Without an explicit hid, the query is built from the saved COM1 and COM2
                    // hardware IDs, joined with OR when both are set.
                    if (string.IsNullOrWhiteSpace(hid))

                    {
                        if (!String.IsNullOrEmpty(DASettings.Com1HID)) {
                            // Backslashes in the saved ID become % wildcards before escaping, so
                            // "A\B" is matched as LIKE '%A%B%'.
                            var segment1 = "((Status = 'Error' OR Status = 'Degraded') AND PNPClass = 'Ports' AND PNPDeviceID LIKE '%" + EscapeWqlString(DASettings.Com1HID.Replace("\\", "%")) + "%')";
                            selectClause += segment1;
                            if (!string.IsNullOrWhiteSpace(DASettings.Com2HID))
                                {  selectClause += " OR "; }
                        }
                        if (!string.IsNullOrWhiteSpace(DASettings.Com2HID)) {

                            var segment2 = "((Status = 'Error' OR Status = 'Degraded') AND PNPClass = 'Ports' AND PNPDeviceID LIKE '%" + EscapeWqlString(DASettings.Com2HID.Replace("\\", "%")) + "%')";
                            selectClause += segment2;

                        }
                        searcher = new System.Management.ManagementObjectSearcher(@"root\CIMV2", selectClause);
                    }
                    else
                    {
                        searcher = new ManagementObjectSearcher(@"root\CIMV2",
                                                               "SELECT * FROM Win32_PnPEntity WHERE " +
                                                               "((Status = 'Error' OR Status = 'Degraded') " +
                                                               "AND PNPClass = 'Ports' " +
                                                               "AND PNPDeviceID LIKE '%" + EscapeWqlString(hid) + "%')");
                    }
                    // Init runs once for each matching port in Error or Degraded state, so two
                    // such ports trigger two full re-initialisations.
                    foreach (ManagementObject queryObj in searcher.Get())
                    { 
                        try
                        {
                            MainWindow.GetInstance.SetTextMessage(String.Format("Resetting USB Connections...    "),
                                                                   color: System.Windows.Media.Colors.Yellow ,messageType:StatusBarMessageType.Other);
                            Init();
                        }
                        catch (ManagementException err)
                        {
                            Trace.WriteLine("[COM Reset Failed] : " + err.Message);
                        }
                    }

                }
                catch (ManagementException err)
                {
                    Trace.WriteLine(err.ToStringRecursive());
                    AdvMessageBox.Show("An error occurred while trying to reset the USB Device ", "Error", AdvMessageBoxIcon.Error);
                }
            });
        }

        #region IDisposable

        /// <summary>
        /// Because the watchers are static, stopping them here also stops event delivery for any
        /// other listener instance.
        /// </summary>
        public void Dispose()
        {
           
                if (coms != null)
                    coms.Dispose();
                deviceCreation.EventArrived -= Device_EventArrived;
                devicePowerStateResumed.EventArrived -= Device_EventArrived;
                deviceCreation.Stop();
                devicePowerStateResumed.Stop();
            
        }

        #endregion IDisposable
    }
}

using System;
using System.Collections.Generic;
using System.IO.Ports;
using GlobalLibrary;
using HelperLibrary;

namespace SerialPortLibrary
{
    /// <summary>
    /// The two badge-reader ports. Each block of data a reader sends is turned into user IDs and
    /// raised through DataReceived; port messages and exceptions go through LogChanged. Creating
    /// and disposing an instance opens nothing.
    /// </summary>
    public class DACom : IDisposable
    {
        /// <summary>
        /// The rate used when the saved baud rate is 0 ("Auto"): the readers' factory setting.
        /// </summary>
        private const int AutoBaudRate = 9600;

        public event EventHandler<EBSerialDataReceivedEventArgs> DataReceived;
        public event SerialErrorReceivedEventHandler ErrorReceived;
        public event EventHandler<EBSerialLogEventArgs> LogChanged;

        /// <summary>
        /// When set, the first character of each user ID read from a port is removed if it is a
        /// digit, e.g. "91234" becomes "1234".
        /// </summary>
        public bool SerialStripLeadingDigit { get; set; }

        public EBSerialPort Com1 { get; private set; }

        public EBSerialPort Com2 { get; private set; }

        public void InitializeCom1Port(string portName, ComOptions comOption, int baudRate)
        {
            Close(true, false);
            Com1 = OpenPort(portName, comOption, baudRate);
        }

        public void InitializeCom2Port(string portName, ComOptions comOption, int baudRate)
        {
            Close(false, true);
            Com2 = OpenPort(portName, comOption, baudRate);
        }

        public void Close(bool closeCom1, bool closeCom2)
        {
            if (closeCom1)
            {
                ClosePort(Com1);
                Com1 = null;
            }
            if (closeCom2)
            {
                ClosePort(Com2);
                Com2 = null;
            }
        }

        public void Dispose()
        {
            Close(true, true);
        }

        /// <summary>
        /// Returns the user ID in magnetic-stripe data. Track 2 (";1234567=...?") gives the digits
        /// before the field separator; otherwise track 1 ("%B1234567^NAME^...?") gives the field
        /// after the format code. Data with neither start sentinel is returned as it is, since the
        /// reader then sends the bare number. A track that reads "E" is a failed swipe and gives an
        /// empty string. Line ends and '?' are left to the caller.
        /// </summary>
        public string GetMagUserID(string rawData)
        {
            int start = rawData.IndexOf(';');
            if (start >= 0)
            {
                return TrackField(rawData, start + 1, '=');
            }

            start = rawData.IndexOf('%');
            if (start >= 0)
            {
                // Format B tracks ("%B<number>^<name>^...") start with the format code.
                if (start + 1 < rawData.Length && rawData[start + 1] == 'B' && rawData.IndexOf('^', start) > 0)
                {
                    start++;
                }
                return TrackField(rawData, start + 1, '^');
            }

            return rawData;
        }

        private static string TrackField(string rawData, int start, char separator)
        {
            int end = rawData.IndexOfAny(new[] { separator, '?', '\r', '\n' }, start);
            string field = end < 0 ? rawData.Substring(start) : rawData.Substring(start, end - start);
            return field == "E" ? string.Empty : field;
        }

        private EBSerialPort OpenPort(string portName, ComOptions comOption, int baudRate)
        {
            var port = new EBSerialPort(portName, baudRate > 0 ? baudRate : AutoBaudRate, comOption);
            // With no reader chosen the port is remembered but not opened.
            if (comOption == ComOptions.None)
            {
                return port;
            }

            port.DataReceived += Port_DataReceived;
            port.ErrorReceived += Port_ErrorReceived;
            try
            {
                port.Open();
                OnLogChanged(port, null, null, String.Format("{0} opened at {1} baud for {2}", port.PortName, port.BaudRate, comOption));
            }
            catch (Exception ex)
            {
                OnLogChanged(port, null, null, ex.GetType().Name + ": " + ex.Message);
            }
            return port;
        }

        private void ClosePort(EBSerialPort port)
        {
            if (port == null)
            {
                return;
            }

            port.DataReceived -= Port_DataReceived;
            port.ErrorReceived -= Port_ErrorReceived;
            try
            {
                port.Close();
            }
            catch (Exception ex)
            {
                OnLogChanged(port, null, null, ex.GetType().Name + ": " + ex.Message);
            }
            port.Dispose();
        }

        private void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            ErrorReceived?.Invoke(sender, e);
        }

        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = (EBSerialPort)sender;
            // One block at a time per port, so the fragment kept in Cache stays in order.
            lock (port)
            {
                string rawData;
                try
                {
                    if (!port.IsOpen)
                    {
                        return;
                    }
                    rawData = port.ReadExisting();
                }
                catch (Exception ex)
                {
                    OnLogChanged(port, null, null, ex.GetType().Name + ": " + ex.Message);
                    return;
                }
                if (rawData.Length == 0)
                {
                    return;
                }

                string dataHex = Hex.EncodeHexString(port.Encoding.GetBytes(rawData));
                OnLogChanged(port, rawData, dataHex, String.Format("{0} bytes received", rawData.Length));

                var args = ParseData(port, rawData);
                args.ComDataHex = dataHex;
                DataReceived?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Splits the data into card reads at each CR. A fragment kept from the previous block
        /// comes first. Each complete read gives its user ID followed by "\r"; a last read with no
        /// CR is passed on as it is, for the receiver to keep in Cache.
        /// </summary>
        private EBSerialDataReceivedEventArgs ParseData(EBSerialPort port, string rawData)
        {
            string data = port.Cache + rawData.Replace("\n", String.Empty);
            port.Cache = null;

            var userIDs = new List<string>();
            string error = null;
            string[] reads = data.Split('\r');
            for (int i = 0; i < reads.Length; i++)
            {
                string read = reads[i];
                if (i == reads.Length - 1)
                {
                    if (read.Length > 0)
                    {
                        userIDs.Add(read);
                    }
                    break;
                }
                if (read.Trim().Length == 0)
                {
                    continue;
                }

                string userID = GetUserID(port.ComOption, read);
                if (userID.Length == 0)
                {
                    error = String.Format("{0}: no user ID in '{1}'", port.PortName, read);
                    continue;
                }
                userIDs.Add(userID + "\r");
            }

            return new EBSerialDataReceivedEventArgs()
            {
                UserID = userIDs.ToArray(),
                Com = port,
                Error = error
            };
        }

        /// <summary>
        /// A magnetic-stripe read is parsed by GetMagUserID. Bioscript and pcProx/barcode readers
        /// send the ID itself, so the read is only trimmed.
        /// </summary>
        private string GetUserID(ComOptions comOption, string read)
        {
            string userID = comOption == ComOptions.MagReader
                ? GetMagUserID(read).Replace("?", String.Empty).Trim()
                : read.Trim();

            if (SerialStripLeadingDigit && userID.Length > 0 && Char.IsDigit(userID[0]))
            {
                userID = userID.Substring(1);
            }
            return userID;
        }

        private void OnLogChanged(EBSerialPort port, string rawData, string dataHex, string message)
        {
            LogChanged?.Invoke(this, new EBSerialLogEventArgs()
            {
                Com = port,
                ComRawData = rawData,
                ComDataHex = dataHex,
                Message = message
            });
        }
    }
}

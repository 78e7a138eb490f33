using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using GlobalLibrary;

namespace SerialPortLibrary
{
    /// <summary>
    /// A badge-reader port: a serial port that knows which reader is attached to it.
    /// </summary>
    public class EBSerialPort : SerialPort
    {
        public EBSerialPort(string portName, int baudRate, ComOptions comOption)
            : base(portName, baudRate)
        {
            ComOption = comOption;
        }

        /// <summary>
        /// The reader attached to this port.
        /// </summary>
        public ComOptions ComOption { get; private set; }

        /// <summary>
        /// Card data left unterminated by the previous read. DACom puts it in front of the next
        /// read and clears it, so a card read split over two reads is parsed whole.
        /// </summary>
        public string Cache { get; set; }

        /// <summary>
        /// The machine's serial ports. Each entry has "Name" (e.g. "USB Serial Port (COM5)"),
        /// "PNPDeviceID" (the hardware ID) and "Description".
        /// </summary>
        public static class SerialPortDetails
        {
            public static List<Dictionary<string, string>> Get()
            {
                var ports = new List<Dictionary<string, string>>();
                if (OperatingSystem.IsWindows())
                {
                    // Windows gives each port a hardware ID that stays the same when the port
                    // gets another COM number.
                    using (var searcher = new ManagementObjectSearcher(
                        "SELECT Name, PNPDeviceID, Description FROM Win32_PnPEntity WHERE PNPClass = 'Ports' AND Name LIKE '%(COM%'"))
                    {
                        foreach (ManagementBaseObject device in searcher.Get())
                        {
                            ports.Add(new Dictionary<string, string>
                            {
                                ["Name"] = device["Name"]?.ToString() ?? "",
                                ["PNPDeviceID"] = device["PNPDeviceID"]?.ToString() ?? "",
                                ["Description"] = device["Description"]?.ToString() ?? ""
                            });
                        }
                    }
                }
                else
                {
                    // Elsewhere only the port names are known; the name is also the hardware ID.
                    foreach (string portName in SerialPort.GetPortNames())
                    {
                        ports.Add(new Dictionary<string, string>
                        {
                            ["Name"] = "Serial Port (" + portName + ")",
                            ["PNPDeviceID"] = portName,
                            ["Description"] = "Serial Port"
                        });
                    }
                }
                return ports;
            }
        }
    }
}

using System;

namespace SerialPortLibrary
{
    /// <summary>
    /// Where an input that failed came from.
    /// </summary>
    public enum SourceUIType
    {
        Input
    }

    /// <summary>
    /// Reports a failure while handling reader input.
    /// </summary>
    public class SerialPortListenerEventArgs : EventArgs
    {
        public SerialPortListenerEventArgs(SourceUIType source, Exception exception, string message)
        {
            Source = source;
            Exception = exception;
            Message = message;
        }

        public SourceUIType Source { get; private set; }

        public Exception Exception { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// The user IDs read from one block of reader data.
    /// </summary>
    public class EBSerialDataReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// One entry per card read. A complete read ends with "\r"; a last entry without it is
        /// the start of a read that the next block completes.
        /// </summary>
        public string[] UserID { get; set; }

        /// <summary>
        /// A status the reader sent with the data. None of the supported readers sends one, so it
        /// stays null.
        /// </summary>
        public int? StatusSys { get; set; }

        public EBSerialPort Com { get; set; }

        public string ComDataHex { get; set; }

        /// <summary>
        /// Why a card read gave no user ID, or null.
        /// </summary>
        public string Error { get; set; }
    }

    /// <summary>
    /// A message about a reader port: data received, the port opened, or an exception.
    /// </summary>
    public class EBSerialLogEventArgs : EventArgs
    {
        public EBSerialPort Com { get; set; }

        public string ComRawData { get; set; }

        public string ComDataHex { get; set; }

        public string Message { get; set; }
    }
}

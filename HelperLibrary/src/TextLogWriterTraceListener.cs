using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace HelperLibrary
{
    /// <summary>
    /// Writes trace output to a text file that rolls over: when a write would make the file
    /// larger than MaxFileSize bytes, the file becomes piece 1 (name.1.ext), older pieces move
    /// up one number and the oldest is deleted, so at most PiecesCount files (the current one
    /// included) are kept. Each line starts with the local date and time and the thread id
    /// when TraceOutputOptions asks for them. Nothing is written while Enabled is false.
    /// </summary>
    public class TextLogWriterTraceListener : TraceListener
    {
        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        private readonly object sync = new object();
        private StreamWriter writer;
        private long currentSize;
        private bool atLineStart = true;

        public TextLogWriterTraceListener(string fileName, string name)
            : base(name)
        {
            FileName = Path.GetFullPath(fileName);
            MaxFileSize = 50 * 1024 * 1024;
            PiecesCount = 5;
            Enabled = true;
        }

        /// <summary>The full path of the current log file.</summary>
        public string FileName { get; private set; }

        /// <summary>The size in bytes at which the file rolls over.</summary>
        public long MaxFileSize { get; set; }

        /// <summary>How many files are kept, the current one included.</summary>
        public long PiecesCount { get; set; }

        /// <summary>While false, everything written is dropped.</summary>
        public bool Enabled { get; set; }

        /// <summary>Setting true adds this listener to Trace.Listeners; false removes it.</summary>
        public bool IsAttachedToTraceListeners
        {
            get { return Trace.Listeners.Contains(this); }
            set
            {
                if (value)
                {
                    if (!Trace.Listeners.Contains(this))
                    {
                        Trace.Listeners.Add(this);
                    }
                }
                else
                {
                    Trace.Listeners.Remove(this);
                }
            }
        }

        public override bool IsThreadSafe
        {
            get { return true; }
        }

        public override void Write(string message)
        {
            WriteText(message, false);
        }

        public override void WriteLine(string message)
        {
            WriteText(message, true);
        }

        public override void Close()
        {
            lock (sync)
            {
                CloseWriter();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IsAttachedToTraceListeners = false;
                Close();
            }
            base.Dispose(disposing);
        }

        private void WriteText(string message, bool newLine)
        {
            if (!Enabled)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            if (atLineStart)
            {
                sb.Append(GetLinePrefix());
            }
            sb.Append(message);
            if (newLine)
            {
                sb.Append(Environment.NewLine);
            }
            string text = sb.ToString();

            lock (sync)
            {
                int byteCount = FileEncoding.GetByteCount(text);
                OpenWriter();
                if (currentSize > 0 && currentSize + byteCount > MaxFileSize)
                {
                    RollOver();
                }
                writer.Write(text);
                writer.Flush();
                currentSize += byteCount;
                atLineStart = newLine;
            }
        }

        private string GetLinePrefix()
        {
            StringBuilder sb = new StringBuilder();
            if ((TraceOutputOptions & TraceOptions.DateTime) != 0)
            {
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)).Append(' ');
            }
            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
            {
                sb.Append("[T").Append(Environment.CurrentManagedThreadId).Append("] ");
            }
            return sb.ToString();
        }

        private void OpenWriter()
        {
            if (writer != null)
            {
                return;
            }

            FileStream stream = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            currentSize = stream.Length;
            writer = new StreamWriter(stream, FileEncoding);
        }

        private void CloseWriter()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }

        private string GetPieceName(long piece)
        {
            if (piece == 0)
            {
                return FileName;
            }

            string dir = Path.GetDirectoryName(FileName);
            string name = Path.GetFileNameWithoutExtension(FileName) + "." + piece.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(FileName);
            return Path.Combine(dir, name);
        }

        private void RollOver()
        {
            CloseWriter();

            long last = Math.Max(PiecesCount, 1) - 1;
            if (last == 0)
            {
                File.Delete(FileName);
            }
            else
            {
                File.Delete(GetPieceName(last));
                for (long i = last - 1; i >= 0; i--)
                {
                    string source = GetPieceName(i);
                    if (File.Exists(source))
                    {
                        File.Move(source, GetPieceName(i + 1));
                    }
                }
            }

            OpenWriter();
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using HelperLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class SessionLogTests
    {
        [Fact]
        public void SessionLog_PastItsSize_RollsOverAndKeepsPieces()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zv-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var traceListener = new TextLogWriterTraceListener(Path.Combine(folder, "EBOfflineSession.log"), Process.GetCurrentProcess().ProcessName);
            try
            {
                // Same order as EBOfflineData.InitLog, with a small size so the test rolls quickly.
                traceListener.TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ThreadId | TraceOptions.Callstack;
                traceListener.MaxFileSize = 2000;
                traceListener.PiecesCount = 3;
                traceListener.Enabled = true;
                traceListener.IsAttachedToTraceListeners = true;
                Trace.AutoFlush = true;
                Assert.Contains(traceListener, Trace.Listeners.Cast<TraceListener>());

                for (int i = 0; i < 200; i++)
                {
                    Trace.WriteLine("zv-line " + i.ToString("D4") + new string('x', 40));
                }

                string[] files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "EBOfflineSession.1.log", "EBOfflineSession.2.log", "EBOfflineSession.log" }, files.Select(Path.GetFileName).ToArray());
                Assert.All(files, f => Assert.True(new FileInfo(f).Length <= 2000));

                string current = File.ReadAllText(traceListener.FileName);
                Assert.Contains("zv-line 0199", current);
                Assert.DoesNotContain("zv-line 0000", string.Concat(files.Select(File.ReadAllText)));
                // The newest lines of the rolled piece come straight before the current file's lines.
                string piece1 = File.ReadAllText(Path.Combine(folder, "EBOfflineSession.1.log"));
                int lastInPiece1 = int.Parse(piece1.Split("zv-line ").Last().Substring(0, 4));
                int firstInCurrent = int.Parse(current.Split("zv-line ")[1].Substring(0, 4));
                Assert.Equal(lastInPiece1 + 1, firstInCurrent);
                // Each line starts with the date and thread id the options ask for.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3} \[T\d+\] ", current);

                // Switched off, nothing more is written.
                traceListener.Enabled = false;
                Trace.WriteLine("zv-after-disable");
                Assert.DoesNotContain("zv-after-disable", File.ReadAllText(traceListener.FileName));
            }
            finally
            {
                traceListener.IsAttachedToTraceListeners = false;
                traceListener.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}

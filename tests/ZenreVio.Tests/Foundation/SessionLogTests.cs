using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GlobalLibrary;
using Xunit;

namespace ZenreVio.Tests.Foundation
{
    public class SessionLogTests
    {
        [Fact]
        public void SessionLog_PastItsSize_RollsOver_AndTurnedOffEndsWithStoppedLine()
        {
            // Global.LogsPath is under the user's local application data folder; point it at a temporary one.
            string home = Path.Combine(Path.GetTempPath(), "zv-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            string savedHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            try
            {
                // As App starts it, with a small size so the test rolls quickly.
                EBOfflineData.InitLog(true, 2000, 3);
                for (int i = 0; i < 200; i++)
                {
                    Trace.WriteLine("zv-line " + i.ToString("D4") + new string('x', 40));
                }

                string[] files = Directory.GetFiles(Global.LogsPath).OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "EBOfflineSession.1.log", "EBOfflineSession.2.log", "EBOfflineSession.log" }, files.Select(Path.GetFileName).ToArray());
                Assert.All(files, f => Assert.True(new FileInfo(f).Length <= 2000));

                string currentFile = Path.Combine(Global.LogsPath, "EBOfflineSession.log");
                string current = File.ReadAllText(currentFile);
                Assert.Contains("zv-line 0199", current);
                Assert.DoesNotContain("zv-line 0000", string.Concat(files.Select(File.ReadAllText)));
                // The newest lines of the rolled piece come straight before the current file's lines.
                string piece1 = File.ReadAllText(Path.Combine(Global.LogsPath, "EBOfflineSession.1.log"));
                int lastInPiece1 = int.Parse(piece1.Split("zv-line ").Last().Substring(0, 4));
                int firstInCurrent = int.Parse(current.Split("zv-line ")[1].Substring(0, 4));
                Assert.Equal(lastInPiece1 + 1, firstInCurrent);
                // Each line starts with the date and thread id the options ask for.
                Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3} \[T\d+\] ", current);

                // Turned off from the System settings page: the stopped line is the last one.
                EBOfflineData.InitLog(false);
                Trace.WriteLine("zv-after-disable");
                Assert.EndsWith("************** Trace Listener Stopped **************", File.ReadAllLines(currentFile).Last(l => l.Trim().Length > 0));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedHome);
                Directory.Delete(home, true);
            }
        }
    }
}

/*
 * Drives the serial badge readers end to end over a socat pseudo-terminal pair shared by every
 * test in the class. SerialPortListener.Init opens the port named in the DASettings COM settings,
 * Send writes card bytes to the other end, and Next pulls status-bar messages from MainWindow's
 * queue until one matches. An unknown person yields a message naming the parsed user ID, so that
 * message shows what each reader option made of the raw data. Reader must set the port, option and
 * baud before every Init, and the constructor empties the queue so old messages cannot match.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DAEIOBoard;
using GlobalLibrary;
using SerialPortLibrary;
using Xunit;
using ZenreVio.Classes;

namespace ZenreVio.Tests.Devices
{
    /// <summary>
    /// A pseudo-terminal pair from socat: DACom opens ReaderPort, the test writes card data to
    /// DevicePort as the reader would.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        private readonly string folder;

        public PtyPair()
        {
            // Each pair gets its own temporary folder to hold the two link names.
            folder = Path.Combine(Path.GetTempPath(), "zenrevio-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ReaderPort = Path.Combine(folder, "reader");
            DevicePort = Path.Combine(folder, "device");
            // socat joins two raw, no-echo pseudo-terminals and exposes them under these link
            // paths.
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={ReaderPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            // This polls every 20 ms, for at most five seconds, until both links exist.
            while (!(File.Exists(ReaderPort) && File.Exists(DevicePort)) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
        }

        public string ReaderPort { get; }

        public string DevicePort { get; }

        public void Dispose()
        {
            // socat is stopped before the folder holding its links is deleted.
            socat.Kill();
            socat.WaitForExit(2000);
            socat.Dispose();
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// The badge readers through SerialPortListener: card data on the pseudo-terminal reaches
    /// Functions.OpenRollCallProfile, whose status-bar message for an unknown person names the user ID.
    /// </summary>
    [Collection("DASettings")]
    public class SerialReaderTests : DataFolderTest, IClassFixture<PtyPair>
    {
        private readonly PtyPair pty;

        public SerialReaderTests(PtyPair pty)
            : base("SerialReader")
        {
            this.pty = pty;
            Local.CreateDBFiles();
            Local.ExecuteDBUpgradeScript(true);
            DASettings.WebServiceAddress = "http://127.0.0.1:1";
            DASettings.AdminUserName = "admin";
            // Messages left over from earlier tests are drained so Next sees only new ones.
            while (MainWindow.GetInstance.Messages.TryTake(out _))
            {
            }
        }

        /// <summary>The first group of the next status-bar message that matches.</summary>
        private static string Next(string pattern)
        {
            // Each take waits up to five seconds. Messages that do not match are thrown away, and
            // the loop ends when none arrives within that time.
            while (MainWindow.GetInstance.Messages.TryTake(out string message, 5000))
            {
                Match match = Regex.Match(message, pattern);
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            Assert.Fail("no status-bar message matched " + pattern);
            return null;
        }

        private static string NextUserId()
        {
            return Next("^Card Scanner - User ID (.*) is not found$");
        }

        private static void Reader(ComOptions option, int baud, string com1Port = "", string com2Port = "")
        {
            DASettings.Com1Port = com1Port;
            DASettings.Com2Port = com2Port;
            // Both readers get the same option and baud, so only the port that is set decides
            // which reader is used.
            DASettings.Com1Option = DASettings.Com2Option = option;
            DASettings.Com1Baud = DASettings.Com2Baud = baud;
        }

        private void Send(string cardData)
        {
            // The device end is opened and closed on every call, with a one-byte buffer and an
            // explicit flush, so each Send is a separate write.
            using (var device = new FileStream(pty.DevicePort, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(cardData);
                device.Write(bytes, 0, bytes.Length);
                device.Flush();
            }
        }

        [Fact]
        public void CardData_EachReaderOption_BecomesUserIds()
        {
            using (var listener = new SerialPortListener())
            {
                // Magnetic stripe, baud 0 (Auto): track 2 wins over track 1; track 1 alone gives
                // its first field; a read split over two writes is joined through Com.Cache.
                Reader(ComOptions.MagReader, 0, com1Port: pty.ReaderPort);
                listener.Init();
                // The data carries both a track 1 part, "%...?", and a track 2 part, ";...?". The
                // ID comes from track 2, taken before '=': 4000123.
                Send("%B4000123^DOE/JANE^?;4000123=2512?\r\n");
                Assert.Equal("4000123", NextUserId());
                Send("%EMP42?\r");
                Assert.Equal("EMP42", NextUserId());
                // The 200 ms pause makes the two halves arrive as separate reads. ";00" and
                // "77=1?" are joined into 0077.
                Send(";00");
                Thread.Sleep(200);
                Send("77=1?\r");
                Assert.Equal("0077", NextUserId());

                // A failed swipe gives no user ID.
                Send(";E?\r");
                // ";E?" is a failed swipe, and the message names the port instead of a user ID.
                Assert.Equal(pty.ReaderPort, Next("^Card Scanner - could not parse (.*)'s received data to get the user Id$"));

                // pcProx/Barcode and Bioscript on the second reader send the ID itself, one per line.
                Reader(ComOptions.PCProx, 19200, com2Port: pty.ReaderPort);
                listener.Init();
                // Each CR ends one ID, and the surrounding spaces are trimmed: " 0012345 " becomes
                // 0012345, followed by 556.
                Send(" 0012345 \r556\r");
                Assert.Equal("0012345", NextUserId());
                Assert.Equal("556", NextUserId());
                Reader(ComOptions.BIOScript, 0, com2Port: pty.ReaderPort);
                listener.Init();
                Send("7788\r");
                Assert.Equal("7788", NextUserId());
            }
        }

        [Fact]
        public void LeadingDigitRule_RemovesOneLeadingDigit()
        {
            DASettings.RemoveLeadingDigits = true;
            using (var listener = new SerialPortListener())
            {
                Reader(ComOptions.MagReader, 0, com1Port: pty.ReaderPort);
                listener.Init();
                // Track 2 gives 91234, and the rule drops its first digit, leaving 1234.
                Send(";91234=55?\r");
                Assert.Equal("1234", NextUserId());
                Reader(ComOptions.PCProx, 0, com1Port: pty.ReaderPort);
                listener.Init();
                // "A123" does not start with a digit, so it is kept as is. "0456" loses only its
                // first zero and becomes 456.
                Send("A123\r0456\r");
                Assert.Equal("A123", NextUserId());
                Assert.Equal("456", NextUserId());
            }
        }

        [Fact]
        public void DeviceEvents_OnlyTheLiveListenerKeepsWatching()
        {
            using (var disposed = new SerialPortListener())
            {
                Reader(ComOptions.PCProx, 0, com1Port: pty.ReaderPort);
                disposed.Init();
            }
            // This takes the first device-arrival watcher created, the one the listener just
            // disposed set up.
            ManagementEventWatcher deviceArrival = ManagementEventWatcher.Created[0];
            using (var listener = new SerialPortListener())
            {
                listener.Init();
                // After the second Init the watcher holds exactly one handler.
                Assert.Single(deviceArrival.Handlers);
                // The stand-in's port query finds no device; the watcher still waits for the next one.
                deviceArrival.Raise();
                Assert.True(deviceArrival.Started);
            }
        }

        [Fact]
        public void GetMagUserID_KeyboardWedgeData_GivesUserId()
        {
            // MainWindow.ParseKeyStrokes then removes CR, LF and '?'.
            var coms = new DACom();
            // Track 2 wins here too, giving 0456.
            Assert.Equal("0456", coms.GetMagUserID("%B99^X^?;0456=1?\r\n"));
            // Data with no track markers comes back unchanged, CR included.
            Assert.Equal("123456\r", coms.GetMagUserID("123456\r"));
            // When both tracks are failed reads, the result is an empty string.
            Assert.Equal(string.Empty, coms.GetMagUserID("%E?;E?\r"));
        }
    }
}

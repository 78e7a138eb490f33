using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GlobalLibrary;
using SerialPortLibrary;
using Xunit;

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
            folder = Path.Combine(Path.GetTempPath(), "zenrevio-pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ReaderPort = Path.Combine(folder, "reader");
            DevicePort = Path.Combine(folder, "device");
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={ReaderPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            var watch = Stopwatch.StartNew();
            while (!(File.Exists(ReaderPort) && File.Exists(DevicePort)) && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
        }

        public string ReaderPort { get; }

        public string DevicePort { get; }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit(2000);
            socat.Dispose();
            Directory.Delete(folder, true);
        }
    }

    public class SerialReaderTests : IClassFixture<PtyPair>
    {
        private readonly PtyPair pty;
        private readonly BlockingCollection<string> userIds = new BlockingCollection<string>();
        private readonly BlockingCollection<string> errors = new BlockingCollection<string>();

        public SerialReaderTests(PtyPair pty)
        {
            this.pty = pty;
        }

        /// <summary>
        /// Subscribes the way SerialPortListener does and handles entries with its rules: an
        /// entry without CR is kept in Com.Cache, a complete one loses CR and '?'.
        /// </summary>
        private DACom NewComs()
        {
            var coms = new DACom();
            coms.DataReceived += (sender, e) =>
            {
                if (e.Error != null)
                {
                    errors.Add(e.Error);
                }
                foreach (string v in e.UserID)
                {
                    string userID = e.Com.Cache + v;
                    e.Com.Cache = null;
                    if (userID.Replace("\r", "").Replace("?", "").Trim().Length == 0)
                    {
                        continue;
                    }
                    if (!userID.EndsWith("\r"))
                    {
                        e.Com.Cache = userID;
                    }
                    else
                    {
                        userIds.Add(userID.Replace("\r", "").Replace("?", ""));
                    }
                }
            };
            return coms;
        }

        private void Send(string cardData)
        {
            using (var device = new FileStream(pty.DevicePort, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(cardData);
                device.Write(bytes, 0, bytes.Length);
                device.Flush();
            }
        }

        private string NextUserId()
        {
            Assert.True(userIds.TryTake(out string userId, 5000), "no user ID arrived");
            return userId;
        }

        [Fact]
        public void CardData_BecomesUserIds_ForEachReaderOption()
        {
            using (DACom coms = NewComs())
            {
                coms.SerialStripLeadingDigit = false;
                coms.Close(true, true);

                // Magnetic stripe, baud 0 (Auto): track 2 wins over track 1; track 1 alone gives
                // its first field; a read split over two writes is joined through Com.Cache.
                coms.InitializeCom1Port(pty.ReaderPort, ComOptions.MagReader, 0);
                Assert.True(coms.Com1.IsOpen);
                Assert.Equal(9600, coms.Com1.BaudRate);
                Send("%B4000123^DOE/JANE^?;4000123=2512?\r\n");
                Assert.Equal("4000123", NextUserId());
                Send("%EMP42?\r");
                Assert.Equal("EMP42", NextUserId());
                Send(";00");
                Thread.Sleep(200);
                Send("77=1?\r");
                Assert.Equal("0077", NextUserId());

                // A failed swipe gives no user ID and reports why.
                Send(";E?\r");
                Assert.True(errors.TryTake(out string error, 5000));
                Assert.Contains(";E?", error);

                // pcProx/Barcode and Bioscript send the ID itself, one per line.
                coms.Close(true, true);
                Assert.Null(coms.Com1);
                coms.InitializeCom2Port(pty.ReaderPort, ComOptions.PCProx, 19200);
                Assert.Equal(19200, coms.Com2.BaudRate);
                Send(" 0012345 \r556\r");
                Assert.Equal("0012345", NextUserId());
                Assert.Equal("556", NextUserId());

                coms.InitializeCom2Port(pty.ReaderPort, ComOptions.BIOScript, 0);
                Send("7788\r");
                Assert.Equal("7788", NextUserId());

                // With no reader chosen the port is not opened.
                coms.InitializeCom1Port(pty.ReaderPort, ComOptions.None, 0);
                Assert.False(coms.Com1.IsOpen);
            }
        }

        [Fact]
        public void LeadingDigitRule_RemovesOneLeadingDigit()
        {
            using (DACom coms = NewComs())
            {
                coms.SerialStripLeadingDigit = true;
                coms.InitializeCom1Port(pty.ReaderPort, ComOptions.MagReader, 0);
                Send(";91234=55?\r");
                Assert.Equal("1234", NextUserId());
                coms.InitializeCom1Port(pty.ReaderPort, ComOptions.PCProx, 0);
                Send("A123\r0456\r");
                Assert.Equal("A123", NextUserId());
                Assert.Equal("456", NextUserId());
            }
        }

        [Fact]
        public void KeyboardWedgeData_GivesUserId()
        {
            // As MainWindow.ParseKeyStrokes: the caller removes CR, LF and '?'.
            Func<string, string> parse = data => new DACom().GetMagUserID(data)
                .Replace("\r", string.Empty).Replace("\n", string.Empty).Replace("?", string.Empty).Trim();

            Assert.Equal("0456", parse("%B99^X^?;0456=1?\r\n"));
            Assert.Equal("123456", parse("123456\r"));
            Assert.Equal(string.Empty, parse("%E?;E?\r"));
        }
    }
}

// The tests' stand-in for the WPF and WMI members that the program's linked files touch (see
// ZenreVio.Tests.csproj). Each does the plainest thing; the window members record what the tests
// assert on. Nothing here is the program's own code.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Media;
using ZenreVio.Classes;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio
{
    /// <summary>
    /// A single shared window that keeps what the program sends to it so tests can assert on it;
    /// nothing is drawn.
    /// </summary>
    public class MainWindow
    {
        /// <summary>
        /// Created once when the type is first used, so every caller and every test in the process
        /// shares the same counters and message queue.
        /// </summary>
        public static MainWindow GetInstance { get; } = new MainWindow();

        public static ControlEventArgs CurrentControlEventArgs { get; set; }

        public bool IsLocked { get; set; }

        /// <summary>Every status-bar message, oldest first.</summary>
        public BlockingCollection<string> Messages { get; } = new BlockingCollection<string>();

        public int MiniViewRefreshes { get; private set; }

        public string InputDeviceStatus { get; private set; }

        /// <summary>
        /// Only the text is kept; colour, overridability and message type are dropped. A test can
        /// Take from Messages to block until the next message arrives.
        /// </summary>
        public void SetTextMessage(string message, Color? color = null, bool? isOverridable = null, StatusBarMessageType messageType = StatusBarMessageType.Other) => Messages.Add(message);

        /// <summary>
        /// Counts calls, so a test can check that a change led to the expected number of refreshes.
        /// </summary>
        public void RefreshRollCallMiniView() => MiniViewRefreshes++;

        public void SetInputDeviceStatus(string statusMessage) => InputDeviceStatus = statusMessage;
    }

    public static class LoadForm
    {
        public static ControlEventArgs Loaded { get; private set; }

        /// <summary>
        /// Keeps only the last argument; each load overwrites the one before.
        /// </summary>
        public static void LoadContainAreaUC(ControlEventArgs e) => Loaded = e;
    }

    public static class AdvMessageBox
    {
        public static string LastMessage { get; private set; }

        /// <summary>
        /// Records the text instead of showing anything, and a later call of either overload
        /// replaces it.
        /// </summary>
        public static void Show(string Message, string Title = "Info", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Info) => LastMessage = Message;

        /// <summary>
        /// Records Ex.Message, so passing a null exception throws here.
        /// </summary>
        public static void Show(Exception Ex, string Title = "Error", AdvMessageBoxIcon Icon = AdvMessageBoxIcon.Error, bool? suppressError = null) => LastMessage = Ex.Message;

        public static string PrintExceptionRec(Exception ex) => HelperLibrary.AdvMessageBox.PrintExceptionRec(ex);
    }

    /// <summary>A question nobody answers.</summary>
    public class MessageWindow
    {
        public MessageWindow(string message) { }

        /// <summary>
        /// Null is neither true nor false, so code that checks for a true answer takes the no path.
        /// </summary>
        public bool? ShowDialog() => null;
    }
}

namespace System.Windows
{
    public class DependencyObject { }

    public class UIElement : DependencyObject { public string Uid { get; set; } }

    /// <summary>
    /// As a record struct, two thicknesses with the same four sides compare equal.
    /// </summary>
    public record struct Thickness(double Left, double Top, double Right, double Bottom);

    public class Application
    {
        public static Application Current { get; } = new Application();

        /// <summary>
        /// One Dispatcher for the whole process; Dispatcher.Invoke runs its work inline.
        /// </summary>
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }
}

namespace System.Windows.Threading
{
    /// <summary>Runs the work at once on the calling thread.</summary>
    public class Dispatcher
    {
        /// <summary>
        /// There is no thread hop: the caller waits for the callback to finish, and exceptions from
        /// the callback reach the caller directly.
        /// </summary>
        public void Invoke(Action callback) => callback();
    }
}

namespace System.Windows.Documents { }

namespace System.Windows.Controls
{
    public class DataGrid : UIElement
    {
        public double RowHeight { get; set; }
        public double MinRowHeight { get; set; }
        public double FontSize { get; set; }
        public Media.FontFamily FontFamily { get; set; }
        public void UpdateLayout() { }
    }
}

namespace System.Windows.Media
{
    public record struct Color(byte A, byte R, byte G, byte B)
    {
        /// <summary>
        /// Alpha is fixed at 255, fully opaque.
        /// </summary>
        public static Color FromRgb(byte r, byte g, byte b) => new Color(255, r, g, b);
    }

    public static class Colors
    {
        public static Color White => Color.FromRgb(255, 255, 255);
        public static Color Red => Color.FromRgb(255, 0, 0);
        public static Color Yellow => Color.FromRgb(255, 255, 0);
    }

    public static class ColorConverter
    {
        /// <summary>"#RRGGBB" or "#AARRGGBB"; other text throws.</summary>
        public static object ConvertFromString(string value)
        {
            // Skips the leading '#' and reads the rest as hex; non-hex text throws
            // FormatException, and more than eight digits overflows UInt32.
            uint v = Convert.ToUInt32(value.Substring(1), 16);
            // For "#FF8000", v is 0xFF8000 and length 7 gives A 255, R 0xFF, G 0x80, B 0x00; for
            // "#80FF0000", A is the top byte 0x80.
            return new Color(value.Length == 7 ? (byte)255 : (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }
    }

    public class Visual : DependencyObject { }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// With no children, any walk of the visual tree ends at its starting element.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference) => 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => null;
    }

    public class Brush { }

    public class SolidColorBrush : Brush { public Color Color { get; set; } }

    public class FontFamily { public double LineSpacing { get; set; } }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { IgnoreColorProfile }

    public enum BitmapCacheOption { OnLoad }

    public class BitmapImage
    {
        public BitmapCreateOptions CreateOptions { get; set; }
        public BitmapCacheOption CacheOption { get; set; }
        public Uri UriSource { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace System.Management
{
    public class WqlEventQuery { public WqlEventQuery(string query) { } }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs { }

    /// <summary>A device event arrives only when a test calls Raise.</summary>
    public class ManagementEventWatcher
    {
        /// <summary>
        /// Every watcher built is added here and the list is static, so a test finds the watchers
        /// the program made by looking in it.
        /// </summary>
        public static List<ManagementEventWatcher> Created { get; } = new List<ManagementEventWatcher>();
        public ManagementEventWatcher(WqlEventQuery query) => Created.Add(this);
        public List<EventArrivedEventHandler> Handlers { get; } = new List<EventArrivedEventHandler>();
        /// <summary>
        /// Subscriptions go into a plain list, so a test can count or inspect them.
        /// </summary>
        public event EventArrivedEventHandler EventArrived { add => Handlers.Add(value); remove => Handlers.Remove(value); }
        public bool Started { get; private set; }
        public void Start() => Started = true;
        public void Stop() => Started = false;
        /// <summary>
        /// Copies the handlers first, so a handler that subscribes or unsubscribes during the raise
        /// cannot disturb the loop; Started is not checked.
        /// </summary>
        public void Raise() => Array.ForEach(Handlers.ToArray(), handler => handler(this, new EventArrivedEventArgs()));
    }

    public class ManagementObject { }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable { public void Dispose() { } }

    /// <summary>Finds nothing.</summary>
    public class ManagementObjectSearcher : IDisposable
    {
        public void Dispose() { }
        public ManagementObjectSearcher(string query) { }
        public ManagementObjectSearcher(string scope, string query) { }
        /// <summary>
        /// Returns a new empty collection on each call, so any loop over the results runs zero
        /// times.
        /// </summary>
        public ManagementObjectCollection Get() => new ManagementObjectCollection();
    }

    public class ManagementException : Exception { }
}

using System;
using System.Windows.Media;

namespace ZenreVio.Classes
{
    /// <summary>
    /// A message waiting in, or shown from, the main window's status bar queue.
    /// </summary>
    public class StatusBarMessage
    {
        public string Message { get; set; }

        /// <summary>
        /// Text colour; null keeps the colour already shown.
        /// </summary>
        public Color? Color { get; set; }

        /// <summary>
        /// Whether the next message may replace this one at once.
        /// </summary>
        public bool IsOverridable { get; set; }

        public StatusBarMessageType MessageType { get; set; }

        /// <summary>
        /// When the message was put on screen.
        /// </summary>
        public DateTime DisplayedTime { get; set; }
    }
}

using System.Runtime.CompilerServices;
using System.Windows;

namespace ZenreVio
{
    /// <summary>
    /// Which hardware-settings section is expanded; None leaves every section collapsed.
    /// </summary>
    public enum HardwareSeetingExpandedView
    {
        None,
        Communication,
        InputConfiguration,
        CameraConfiguration
    }
}

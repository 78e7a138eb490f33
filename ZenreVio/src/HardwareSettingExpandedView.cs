/*
 * None is declared first, so it is the default value of this enum.
 */
namespace ZenreVio
{
    public enum HardwareSettingExpandedView
    {
        None,
        Communication,
        InputConfiguration,
        CameraConfiguration
    }
}

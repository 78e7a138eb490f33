/*
 * Lists the program's screens as named constants, from MainOptions through None, each taking an
 * implicit integer value that counts up from zero in declaration order.
 */
namespace ZenreVio
{
    public enum Views
    {
        /// <summary>
        /// MainOptions is zero, so an unassigned Views field or default(Views) yields MainOptions
        /// rather than None.
        /// </summary>
        MainOptions,
        StatusBoard,
        StatusBoardFilter,
        StatusBoardGroupList,
        StatusBoardUsersList,
        RollCall,
        NewRollCall,
        NewRollCallConfig,
        RollCallList,
        RollCallListFilter,
        OpenRollCall,
        ContactInfo,
        Settings,
        Search,
        StatusBoardBySearch,
        FilterList,
        SortBy,
        UserList,
        CommSettings,
        CommSettingsPort,
        CommSettingsBaud,
        CommSettingsOption,
        LockMustering,
        RollCallProfiles,
        RollCallConfigDetails,
        RollCallMiniView,
        RollCallMiniViewFilterGroup,
        RollCallMiniViewFontColor,
        StatusBoardByRollCallMiniViewSearch,
        Keypad,
        Keyboard,
        Activation,
        InputSettings,
        InputConfigurations,
        HardwareSettings,
        SystemSettings,
        ConnectionSettings,
        StatusBoardSettings,
        MusterConfigSetting,
        ActionSetting,
        FaceMuster,
        /// <summary>
        /// FaceRegistration is 41 and None is 42; a member inserted above this point changes the
        /// number of every member below it.
        /// </summary>
        FaceRegistration,
        /// <summary>
        /// No screen, for a view that is not known, such as the parent of a screen opened with
        /// none.
        /// </summary>
        None
    }
}

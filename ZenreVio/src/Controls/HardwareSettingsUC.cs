/*
 * Hosts three collapsible hardware settings sections (communication, inputs, camera), fills each
 * with its own settings control and remembers which sections were open. A static status record
 * shared by all instances is written when a page unloads and applied when the next page builds its
 * sections. A view requested through the parent arguments can overwrite that record first. The
 * page also sizes itself from the primary screen, once at construction and again on display
 * setting changes until it is replaced.
 */
using ZenreVio.ControlsEventArgs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenreVio.Controls
{
    public partial class HardwareSettingsUC : BaseControl
    {
        /// <summary>
        /// Static so the open state outlives the page: one instance's Unloaded handler writes it
        /// and the next instance's AddControls reads it. It stays null until the first unload or
        /// requested view, and the expanders then keep their markup defaults.
        /// </summary>
        private static ExpanderStatus ExpanderPreviousStatus;
        public bool AllowOpenAll { get; set; } = true;
        /// <summary>
        /// Grids in the expander container whose first child is an Expander; these are the sections
        /// that can be collapsed as a group.
        /// </summary>
        private IList<Grid> _expanderSections = new List<Grid>();
        public HardwareSettingsUC()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it walks expanderContainer's children.
            RecordAllExpanders();
            this.Unloaded += HardwareSettingsUC_Unloaded;
        }

        private void HardwareSettingsUC_Unloaded(object sender, RoutedEventArgs args)
        {
            // Snapshot taken on unload so that the next page, built fresh, reopens the same
            // sections.
            HardwareSettingsUC.ExpanderPreviousStatus = new ExpanderStatus()
            {
                CommunicationExpanderStatus = this.CommunicationExpander.IsExpanded,
                InputsExpanderStatus = InputsExpander.IsExpanded,
                CameraExpanderStatus = CameraExpander.IsExpanded
            };
        }

        public HardwareSettingsUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
            // Called once directly so the sizes are set before any display change happens; the
            // handler ignores sender.
            SystemEvents_DisplaySettingsChanged(null, EventArgs.Empty);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // Runs before AddControls so that a view requested by the parent replaces the
            // remembered status before it is applied.
            LoadExpanderView();
            AddControls();
        }

        public override void OnShowingNewUserControl(ControlEventArgs newUserControlEventArgs)
        {
            base.OnShowingNewUserControl(newUserControlEventArgs);
            // SystemEvents is static, so the handler would keep this page alive once replaced.
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            try
            {
                // Only landscape screens resize; in portrait the widths keep their previous
                // values. Example: a 1920 by 1080 screen gives a viewbox width of 1826 and a
                // container width of 960.
                if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
                {
                    HardwareViewbox.Width = SystemParameters.PrimaryScreenWidth - 94;
                    expanderContainer.Width = (SystemParameters.PrimaryScreenWidth) * 0.5;
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }

        private void RecordAllExpanders()
        {
            foreach (var child in expanderContainer.Children)
            {
                Grid grid = child as Grid;
                if (grid != null)
                {
                    // Only grids whose first child is an Expander count as sections; other
                    // children of the container are skipped.
                    if (grid.Children[0] is Expander)
                    {
                        _expanderSections.Add(grid);
                    }
                }
            }
        }

        private void AddControls()
        {
            CommunicationGrid.Children.Add(new CommsSettingsUC(ControlEventArgs));
            InputsGrid.Children.Add(new InputConfigurationsUC(ControlEventArgs));
            CameraGrid.Children.Add(new CameraConfigurationsUC(ControlEventArgs));
            if (HardwareSettingsUC.ExpanderPreviousStatus != null)
            {
                CommunicationExpander.IsExpanded = ExpanderPreviousStatus.CommunicationExpanderStatus;
                InputsExpander.IsExpanded = ExpanderPreviousStatus.InputsExpanderStatus;
                CameraExpander.IsExpanded = ExpanderPreviousStatus.CameraExpanderStatus;
            }
        }

        private void Section_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With AllowOpenAll true (the default) sections open independently. When it is false,
            // the clicked section becomes the only one left open because every other recorded
            // section is collapsed.
            if (AllowOpenAll)
                return;

            if (!(sender is Grid))
                return;

            // The clicked grid is left out by comparing Name values, not references.
            var allOtherGrids = _expanderSections.Where(g => g.Name != ((Grid)sender).Name);
            foreach (var grid in allOtherGrids)
            {
                if (grid.Children.Count > 0)
                {
                    var expander = grid.Children[0] as Expander;
                    if (expander != null)
                    {
                        expander.IsExpanded = false;

                    }
                }
            }
        }

        private void LoadExpanderView()
        {
            var view = ControlEventArgs.ParentControlEventArgs?.CurrentHardwareSettingView;
            // Example: the view CameraConfiguration yields a status with only the camera section
            // open. None, or a missing parent, leaves the remembered status as it is.
            if (view != null && view != HardwareSettingExpandedView.None)
            {
                ExpanderPreviousStatus = new ExpanderStatus()
                {
                    CommunicationExpanderStatus = (view == HardwareSettingExpandedView.Communication),
                    InputsExpanderStatus = (view == HardwareSettingExpandedView.InputConfiguration),
                    CameraExpanderStatus = (view == HardwareSettingExpandedView.CameraConfiguration)
                };
                // Resetting to None makes the request one-shot, so a later page falls back to the
                // unload snapshot.
                ControlEventArgs.ParentControlEventArgs.CurrentHardwareSettingView = HardwareSettingExpandedView.None;
            }
        }

        /// <summary>
        /// Open state of each of the three expanders, copied between page instances.
        /// </summary>
        private class ExpanderStatus
        {
            public bool CommunicationExpanderStatus { get; set; }
            public bool InputsExpanderStatus { get; set; }
            public bool CameraExpanderStatus { get; set; }
        }
    }
}

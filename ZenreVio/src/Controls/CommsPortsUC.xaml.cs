/*
 * Builds a list of the machine's serial ports at run time so the user can assign one to Com1 or
 * Com2. The constructor takes the port number from CommControlEventArgs and only then fills the
 * list. FillPorts reads the sorted port names and drops any port already held by the other slot,
 * and addGridRow adds one button per remaining port to MainGrid. A click stores the button's name
 * as the port, blanks the HID, clears the grid rows and goes back one breadcrumb before refreshing
 * the comms view.
 */
using ZenreVio.ControlsEventArgs;
using GlobalLibrary;
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZenreVio.Controls
{
    public partial class CommsPortsUC : BaseControl
    {
        /// <summary>
        /// 1 targets Com1 and 2 targets Com2. FillPorts filters only for these two values, while
        /// btn_Click treats anything other than 1 as Com2.
        /// </summary>
        private int portOption = 1;

        public CommsPortsUC()
        {
            InitializeComponent();
        }
        public CommsPortsUC(ControlEventArgs e) : this()
        {
            this.ControlEventArgs = e;
            if (e is CommControlEventArgs ce)
            {
                portOption = ce.PortOption;
                // Without CommControlEventArgs no rows are added and the grid stays empty.
                FillPorts();
            }
        }

        private void FillPorts()
        {
            // Counts only the rows actually added, so skipped ports leave no gap in the tab order.
            int tabIndex = 0;
            string[] portNames = SerialPort.GetPortNames();
            // Names are sorted as strings, so COM10 is listed before COM2.
            Array.Sort(portNames);

            foreach (string name in portNames)
            {
                if (portOption == 1)
                {
                    //skip the port for com1 if it's already being used for com2
                    if (DAEIOBoard.DASettings.Com2Port == name)
                    {
                        // A port whose name matches the other slot is still listed when that
                        // slot's option is None; only an active option makes it unavailable.
                        if (DAEIOBoard.DASettings.Com2Option != ComOptions.None)
                        {
                            continue;
                        }
                    }
                }
                else if (portOption == 2)
                {
                    //skip the port for com2 if it's already being used for com1
                    if (DAEIOBoard.DASettings.Com1Port == name)
                    {
                        if (DAEIOBoard.DASettings.Com1Option != ComOptions.None)
                        {
                            continue;
                        }
                    }
                }
                addGridRow(name, tabIndex);
                tabIndex++;
            }
        }

        private void addGridRow(string portName, int tabIndex)
        {
            // Each row is a sixth of the control height in pixels; for example, a height of 600
            // gives 100-pixel rows.
            RowDefinition gridRow = new RowDefinition() { Height = new GridLength((MainWindow.UserControlHeight / 6), GridUnitType.Pixel) };
            MainGrid.RowDefinitions.Add(gridRow);

            // The row just added is the last one, so its index is Count - 1.
            int row = MainGrid.RowDefinitions.Count - 1;
            TextBlock textBlock = new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.Black),
                Text = portName,
            };
            // The port name is kept in the button's Name so that btn_Click can read it back as the
            // setting, and the text block shows the same name.
            Button button = new Button()
            {
                Style = (Style)Application.Current.FindResource("DefaultOptionButton"),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(40, 5, 40, 5),
                FontSize = 0.1 * MainWindow.UserControlHeight,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DDDDDD")),
                Name = portName,
                IsTabStop = true,
                TabIndex = tabIndex
            };
            button.Click += btn_Click;
            button.SetValue(Grid.RowProperty, row);
            button.Content = textBlock;
            if (!MainGrid.Children.Contains(button))
            {
                MainGrid.Children.Add(button);
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                if (portOption == 1)
                {
                    // A newly chosen port blanks the HID for that slot, so only the port name
                    // identifies the device.
                    DAEIOBoard.DASettings.Com1Port = btn.Name;
                    DAEIOBoard.DASettings.Com1HID = "";
                }
                else
                {
                    DAEIOBoard.DASettings.Com2Port = btn.Name;
                    DAEIOBoard.DASettings.Com2HID = "";
                }
                // Only the row definitions are cleared here; the buttons remain in
                // MainGrid.Children.
                MainGrid.RowDefinitions.Clear();
                MainWindow.BackBreadCrumb(1);
                // Dispatcher.Invoke runs the refresh on the UI thread and waits for it, after
                // navigation has already gone back.
                Application.Current.Dispatcher.Invoke(new Action(() => { MainWindow.GetInstance.RefreshComms(); }));
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex, "Error", AdvMessageBoxIcon.Error);
            }
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void ScrollViewer_ManipulationDelta(object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            Control_ManipulationDelta(sender, e);
        }
    }
}

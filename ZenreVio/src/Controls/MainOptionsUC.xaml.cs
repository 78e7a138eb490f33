using System;
using System.Windows;
using ZenreVio.ControlsEventArgs;

namespace ZenreVio.Controls
{
    /// <summary>
    /// Home screen: one tile for each main area. It covers the breadcrumb row, so every screen
    /// it opens has it as the first breadcrumb item.
    /// </summary>
    public partial class MainOptionsUC : BaseControl
    {
        public MainOptionsUC()
        {
            InitializeComponent();
        }

        public MainOptionsUC(ControlEventArgs e) : this()
        {
            ControlEventArgs = e;
        }

        private void btnOption_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is MainOptionButton btn)
                {
                    var view = btn.View;
                    // When a settings password is required, Settings is reached through the
                    // admin password form, which opens Settings once the password matches.
                    if (view == Views.Settings && DAEIOBoard.DASettings.RequireSettingsAdminPassword)
                    {
                        view = Views.Activation;
                    }

                    LoadForm.LoadContainAreaUC(new ControlEventArgs(view, ControlEventArgs));
                }
            }
            catch (Exception ex)
            {
                AdvMessageBox.Show(ex);
            }
        }
    }
}

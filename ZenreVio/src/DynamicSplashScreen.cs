/*
 * Borderless, transparent window kept out of the taskbar. It centers itself on the primary screen
 * when first loaded and can render its own content to an image file.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenreVio
{
    public class DynamicSplashScreen : Window
    {
        public DynamicSplashScreen()
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.Manual;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;

            Background = Brushes.Transparent;

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Centering uses the Width and Height in effect when the window loads.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Center the window whenever size is detected.
            Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
            Top = (SystemParameters.PrimaryScreenHeight - Height) / 2;
            // The handler detaches itself, so any later Loaded event leaves the position alone.
            Loaded -= OnLoaded;
        }

        public void Capture(string filePath)
        {
            // PNG is the default format.
            Capture(filePath, new PngBitmapEncoder());
        }

        public void Capture(string filePath, BitmapEncoder encoder)
        {
            // Renders at 96 DPI, with Width and Height truncated to whole pixels, so 400.7 becomes
            // 400.
            var bitmap = new RenderTargetBitmap(
                (int)Width,
                (int)Height,
                96,
                96,
                PixelFormats.Pbgra32
            );
            bitmap.Render(this);
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            // File.Create replaces any existing file at filePath.
            using (var stream = File.Create(filePath))
            {
                encoder.Save(stream);
            }

        }
    }
}

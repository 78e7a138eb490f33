// Stand-in for OpenCvSharp4.WpfExtensions (not served here): Mat.ToWriteableBitmap, copying the
// Mat's pixels into a new WPF bitmap.

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class WriteableBitmapConverter
    {
        /// <summary>
        /// Copies an 8-bit Mat (1 channel gray, 3 channels BGR, 4 channels BGRA) into a new
        /// 96 dpi WriteableBitmap of the same size.
        /// </summary>
        public static WriteableBitmap ToWriteableBitmap(this Mat src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (src.Depth() != MatType.CV_8U)
                throw new ArgumentException("Only 8-bit images can be converted.", nameof(src));

            PixelFormat format;
            switch (src.Channels())
            {
                case 1:
                    format = PixelFormats.Gray8;
                    break;
                case 3:
                    format = PixelFormats.Bgr24;
                    break;
                case 4:
                    format = PixelFormats.Bgra32;
                    break;
                default:
                    throw new ArgumentException("Only 1, 3 or 4 channel images can be converted.", nameof(src));
            }

            int width = src.Width;
            int height = src.Height;
            var bitmap = new WriteableBitmap(width, height, 96, 96, format, null);
            int stride = (int)src.Step();
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), src.Data, stride * height, stride);
            return bitmap;
        }
    }
}

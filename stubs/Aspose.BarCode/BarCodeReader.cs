// Stand-in for Aspose.BarCode (not served here): the reader the program calls, handing the decoding
// on to ZXing.Net. The image is read with SkiaSharp and its pixels passed to ZXing.Net.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkiaSharp;
using ZXing;

namespace Aspose.BarCode.BarCodeRecognition
{
    public enum DecodeType
    {
        Pdf417,
        QR
    }

    public class BarCodeReader : IDisposable
    {
        private readonly Stream _stream;
        private readonly DecodeType[] _decodeTypes;

        /// <summary>
        /// With no type given every symbology ZXing.Net knows is tried. The stream stays the
        /// caller's; it is read from its current position when ReadBarCodes runs.
        /// </summary>
        public BarCodeReader(Stream stream, params DecodeType[] decodeTypes)
        {
            _stream = stream;
            _decodeTypes = decodeTypes;
        }

        /// <summary>
        /// Returns one result per barcode found; an image with none gives an empty array.
        /// </summary>
        public BarCodeResult[] ReadBarCodes()
        {
            // Read into a buffer first: SkiaSharp would close a stream it is handed.
            byte[] image;
            using (var buffer = new MemoryStream())
            {
                _stream.CopyTo(buffer);
                image = buffer.ToArray();
            }

            using (SKBitmap decoded = SKBitmap.Decode(image))
            {
                if (decoded == null)
                    throw new ArgumentException("The stream does not hold an image that can be read.");

                using (SKBitmap bitmap = ToBgra(decoded))
                {
                    var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height,
                        RGBLuminanceSource.BitmapFormat.BGRA32);

                    var reader = new BarcodeReaderGeneric();
                    reader.Options.TryHarder = true;
                    if (_decodeTypes != null && _decodeTypes.Length > 0)
                        reader.Options.PossibleFormats = _decodeTypes.Select(ToBarcodeFormat).ToList();

                    Result[] results = reader.DecodeMultiple(source);
                    if (results == null)
                        return new BarCodeResult[0];

                    var list = new List<BarCodeResult>();
                    foreach (Result result in results)
                    {
                        list.Add(new BarCodeResult(result.Text, BoundingRectangle(result.ResultPoints)));
                    }
                    return list.ToArray();
                }
            }
        }

        public void Dispose()
        {
        }

        private static SKBitmap ToBgra(SKBitmap bitmap)
        {
            var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            var copy = new SKBitmap(info);
            if (!bitmap.CopyTo(copy, SKColorType.Bgra8888))
            {
                copy.Dispose();
                throw new ArgumentException("The image's pixels could not be read.");
            }
            return copy;
        }

        private static BarcodeFormat ToBarcodeFormat(DecodeType decodeType)
        {
            switch (decodeType)
            {
                case DecodeType.Pdf417:
                    return BarcodeFormat.PDF_417;
                case DecodeType.QR:
                    return BarcodeFormat.QR_CODE;
                default:
                    throw new ArgumentOutOfRangeException(nameof(decodeType));
            }
        }

        /// <summary>
        /// The smallest rectangle holding every point ZXing.Net reports for the barcode.
        /// </summary>
        private static Aspose.Drawing.Rectangle BoundingRectangle(ResultPoint[] points)
        {
            if (points == null || points.Length == 0)
                return new Aspose.Drawing.Rectangle(0, 0, 0, 0);

            int left = (int)Math.Floor(points.Min(p => p.X));
            int top = (int)Math.Floor(points.Min(p => p.Y));
            int right = (int)Math.Ceiling(points.Max(p => p.X));
            int bottom = (int)Math.Ceiling(points.Max(p => p.Y));
            return new Aspose.Drawing.Rectangle(left, top, right - left, bottom - top);
        }
    }

    public class BarCodeResult
    {
        public BarCodeResult(string codeText, Aspose.Drawing.Rectangle rectangle)
        {
            CodeText = codeText;
            Region = new BarCodeRegionParameters(rectangle);
        }

        public string CodeText { get; }
        public BarCodeRegionParameters Region { get; }
    }

    public class BarCodeRegionParameters
    {
        public BarCodeRegionParameters(Aspose.Drawing.Rectangle rectangle)
        {
            Rectangle = rectangle;
        }

        public Aspose.Drawing.Rectangle Rectangle { get; }
    }
}

/*
 * Decodes barcodes from an image stream with the Aspose recognizer, set up from the application's
 * barcode settings. The constructor reads those settings and applies the Aspose license. Decode
 * then builds a reader limited to the enabled symbologies and copies each hit's text and region
 * into a BarcodeResult list.
 */
using System.Collections.Generic;
using System.IO;
using Aspose.BarCode.BarCodeRecognition;
using Aspose.Drawing;
using DAEIOBoard;

namespace ZenreVio.Services
{
    public class BarcodeReader
    {
        private readonly BarcodeSetting _barcodeSetting;

        public BarcodeReader()
        {
            // A null setting means recognition is switched off, so construction fails here instead
            // of at decode time.
            _barcodeSetting = DASettings.BarcodeSetting;
            if (_barcodeSetting == null) { 
                throw new System.Exception("Barcode recognition is not enabled. Please enable in Settings -> System.");
            }

            LicenseHelper.ApplyAsposeLicense();
        }

        public List<BarcodeResult> Decode(Stream stream)
        {
            var list = new List<BarcodeResult>();
            using (var reader = CreateAsposeBarCodeReader(stream))
            {
                // No barcodes found gives an empty list, not null.
                foreach (BarCodeResult result in reader.ReadBarCodes())
                {
                    list.Add(new BarcodeResult
                    {
                        Value = result.CodeText,
                        Rectangle = result.Region.Rectangle
                    });
                }
            }
            return list;
        }

        private BarCodeReader CreateAsposeBarCodeReader(Stream stream) 
        {
            // Both flags together restrict the reader to PDF417 and QR. With neither flag set, the
            // reader is built without decode types, which leaves the choice of symbologies to the
            // library's default.
            if (_barcodeSetting.RecognizePdf417 && _barcodeSetting.RecognizeQR)
                return new BarCodeReader(stream, DecodeType.Pdf417, DecodeType.QR);

            if (_barcodeSetting.RecognizePdf417)
                return new BarCodeReader(stream, DecodeType.Pdf417);

            if (_barcodeSetting.RecognizeQR)
                return new BarCodeReader(stream, DecodeType.QR);

            return new BarCodeReader(stream);
        }
    }

    public class BarcodeResult
    {
        public string Value { get; set; }
        public Rectangle Rectangle { get; set; }
    }
}

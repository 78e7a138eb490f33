using System;
using DAEIOBoard;
using Xunit;
using ZenreVio.Services;

namespace ZenreVio.Tests.Barcode
{
    /// <summary>
    /// The barcode job's start, as MusterPip meets it: the reader is created from
    /// DASettings.BarcodeSetting, which the System settings screen stores (null when off).
    /// The settings file is kept in a temporary data folder.
    /// </summary>
    [Collection("DASettings")]
    public class BarcodeReaderStartTests : DataFolderTest
    {
        public BarcodeReaderStartTests()
            : base("Barcode")
        {
        }

        [Fact]
        public void Reader_BarcodeRecognitionOff_Refuses()
        {
            // The settings screen stores null when no barcode type is checked.
            DASettings.BarcodeSetting = null;

            Exception ex = Assert.Throws<Exception>(() => new BarcodeReader());
            Assert.Equal("Barcode recognition is not enabled. Please enable in Settings -> System.", ex.Message);
        }

        [Fact]
        public void Reader_LicenceResourceAbsent_StopsAtLicenceCheck()
        {
            DASettings.BarcodeSetting = new BarcodeSetting { RecognizePdf417 = true, RecognizeQR = true };

            Assert.DoesNotContain(typeof(BarcodeReader).Assembly.GetManifestResourceNames(),
                x => x.EndsWith("Aspose.BarCode.NET.lic.enc"));
            // The encrypted licence resource cannot be found, so no reader is made.
            Assert.Throws<InvalidOperationException>(() => new BarcodeReader());
            // A failed attempt is not remembered as applied: the next start refuses again.
            Assert.Throws<InvalidOperationException>(() => new BarcodeReader());
        }

    }
}

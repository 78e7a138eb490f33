// Stand-in for Aspose.BarCode (not served here): the licence class. Like every licence stand-in in
// this build it accepts no licence.

using System;
using System.IO;

namespace Aspose.BarCode
{
    public class License
    {
        /// <summary>
        /// Always refuses: this build holds no licence service, so no licence is ever accepted.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("The barcode licence is not valid.");
        }
    }
}

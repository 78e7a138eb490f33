/*
 * Loads the Aspose.BarCode license from an encrypted resource embedded in the assembly, and
 * records success in a static flag so later calls return at once. ApplyAsposeLicense finds the one
 * resource whose name ends with the license file name and DES-decrypts it with the class's key and
 * IV. It then reads a 4-byte length prefix, reads that many bytes of license data and hands them
 * to the Aspose License. EncryptLicenseFile produces that format: the length prefix followed by
 * the plain license, encrypted with the same key and IV.
 */
using Aspose.BarCode;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace ZenreVio.Services
{
    internal class LicenseHelper
    {
        /// <summary>
        /// Each character becomes one byte, so both strings must be exactly 8 characters with codes
        /// under 256 to form a valid DES key and IV.
        /// </summary>
        private const string _encryptionKey = "KEY_HERE";
        private const string _initVector = "IV__HERE";
        /// <summary>
        /// Set only after SetLicense returns, so a failed attempt leaves it false and the next call
        /// tries again.
        /// </summary>
        private static bool _asposeLicenseApplied = false;

        public static void ApplyAsposeLicense()
        {
            // Already applied?
            if (_asposeLicenseApplied)
                return;

            // Let's find the embedded license
            var thisAssembly = Assembly.GetExecutingAssembly();
            // Single throws if no resource name, or more than one, ends with this suffix.
            var resource = thisAssembly.GetManifestResourceNames()
                .Single(x => x.EndsWith("Aspose.BarCode.NET.lic.enc"));

            using (Stream encFileStream = thisAssembly.GetManifestResourceStream(resource))
            {
                using (var ms = new MemoryStream())
                {
                    encFileStream.CopyTo(ms);
                    MemoryStream decryptedStream = null;

                    // Let's decrypt the file manually
                    using (var cryptoProvider = DES.Create())
                    {
                        cryptoProvider.Key = _encryptionKey.Select(Convert.ToByte).ToArray();
                        cryptoProvider.IV = _initVector.Select(Convert.ToByte).ToArray();
                        var readMemoryStream = new MemoryStream(ms.ToArray());
                        readMemoryStream.Position = 0;

                        // Decrypt into a memory stream
                        using (var cryptoStream = new CryptoStream(readMemoryStream, 
                            cryptoProvider.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            byte[] lengthBytes = new byte[4];
                            cryptoStream.Read(lengthBytes, 0, lengthBytes.Length);
                            // The first four decrypted bytes hold the plain license length,
                            // written by EncryptLicenseFile in the machine's byte order. A
                            // 1,200-byte license, for example, is prefixed by the Int32 1200, and
                            // exactly that many bytes are then read as the license.
                            var decrypdedBytes = new byte[BitConverter.ToInt32(lengthBytes, 0)];
                            cryptoStream.Read(decrypdedBytes, 0, decrypdedBytes.Length);
                            decryptedStream = new MemoryStream(decrypdedBytes);
                        }
                    }

                    // Set the license
                    Aspose.BarCode.License lic = new Aspose.BarCode.License();
                    lic.SetLicense(decryptedStream);

                    _asposeLicenseApplied = true;
                }
            }
        }

        /// <summary>
        ///  For developer purposes only. Not part of the production.
        /// </summary>
        /// <param name="plainTextLicenseFilePath"></param>
        private void EncryptLicenseFile(string plainTextLicenseFilePath)
        {
            // Read decrypted license file
            MemoryStream licenseMemoryStream = null;
            // Reads the whole plain license into memory first, so its length is known before the
            // prefix is written.
            using (var fs = new FileStream(plainTextLicenseFilePath, FileMode.Open))
            {
                var licenseFileBytes = new byte[fs.Length];
                fs.Read(licenseFileBytes, 0, licenseFileBytes.Length);
                licenseMemoryStream = new MemoryStream(licenseFileBytes);
            }

            MemoryStream encryptedLicenseStream = null;

            // Encrypt the license. Save the encrypted license data to memory
            using (var cryptoProvider = DES.Create())
            {
                cryptoProvider.Key = _encryptionKey.Select(Convert.ToByte).ToArray();
                cryptoProvider.IV = _initVector.Select(Convert.ToByte).ToArray();
                MemoryStream encryptedMemoryStream = new MemoryStream();
                using (var cryptoStream = new CryptoStream(encryptedMemoryStream, 
                    cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // The Int32 length goes first so decryption knows how many license bytes
                    // follow.
                    cryptoStream.Write(BitConverter.GetBytes((int)licenseMemoryStream.Length), 0, 4);
                    cryptoStream.Write(licenseMemoryStream.ToArray(), 0, (int)licenseMemoryStream.Length);
                }

                // Runs after the CryptoStream is disposed, because disposal flushes the final
                // padded block; reading the buffer inside the using block would lose it. The
                // output path appends ".enc", so "Aspose.BarCode.NET.lic" becomes
                // "Aspose.BarCode.NET.lic.enc", the suffix ApplyAsposeLicense searches for.
                encryptedLicenseStream = new MemoryStream(encryptedMemoryStream.ToArray());

                // Write the encrypted bytes to file
                File.WriteAllBytes(plainTextLicenseFilePath + ".enc", encryptedLicenseStream.ToArray());
            }
        }
    }
}

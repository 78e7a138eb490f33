namespace DAEIOBoard
{
    /// <summary>
    /// Which barcode types the camera looks for. Stored in DASettings.BarcodeSetting; a null
    /// setting means barcode recognition is off.
    /// </summary>
    public class BarcodeSetting
    {
        public bool RecognizePdf417 { get; set; }

        public bool RecognizeQR { get; set; }
    }
}

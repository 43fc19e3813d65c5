// Stand-in for ZXing.Net.Mobile.Forms, which no registry serves here. The camera is a device: the
// stand-in device shows the view a QR code through ShowCode, as a camera frame that the served
// ZXing.Net decodes with the view's options; a decoded code is raised as a scan result only while
// scanning and analysing are on.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; }
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }

        public void ShowCode(string text)
        {
            if (!IsScanning || !IsAnalyzing)
                return;
            var matrix = new MultiFormatWriter().encode(text, BarcodeFormat.QR_CODE, 200, 200);
            var frame = new byte[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    frame[y * matrix.Width + x] = matrix[x, y] ? (byte)0 : (byte)255;
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = Options?.TryHarder ?? false;
            reader.Options.PossibleFormats = Options?.PossibleFormats;
            var result = reader.Decode(new PlanarYUVLuminanceSource(frame, matrix.Width, matrix.Height, 0, 0, matrix.Width, matrix.Height, false));
            if (result != null)
                OnScanResult?.Invoke(result);
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

/*
 * Shows a back-camera scanner limited to QR codes for the given UserPath, displays each decoded
 * text in an alert, and runs the camera only while the page is visible.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace Percorsi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QRCodePage : ContentPage
    {
        public QRCodePage(UserPath path)
        {
            // Must run first, because it creates ctrlScanner and the BindingContext that the next
            // lines use.
            InitializeComponent();
            (BindingContext as QRCodeViewModel).UserPath = path;
            ctrlScanner.Options = new ZXing.Mobile.MobileBarcodeScanningOptions()
            {
                AutoRotate = true,
                UseFrontCameraIfAvailable=false,
                TryHarder=true,
                PossibleFormats=new List<ZXing.BarcodeFormat>() 
                { 
                    ZXing.BarcodeFormat.QR_CODE
                }
            };
            ctrlScanner.OnScanResult += (result) =>
            {
                // UI calls must run on the main thread, so the alert is posted there from the scan
                // handler.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Scanned Barcode", result.Text, "OK");
                });
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scanning drives the camera and analyzing drives decoding; OnDisappearing turns both
            // off when the page leaves the screen.
            ctrlScanner.IsScanning = true;
            ctrlScanner.IsAnalyzing = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ctrlScanner.IsScanning = false;
            ctrlScanner.IsAnalyzing = false;
        }
    }
}

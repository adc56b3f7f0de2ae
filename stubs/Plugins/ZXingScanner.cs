// Stand-in for the ZXing.Net.Mobile.Forms package (not served here). The camera is a device: the
// text a scan reads is handed in with Scan, and raised as OnScanResult while the page scans.
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning { get; set; }

        public ZXingScannerPage()
        {
            Title = "Scan";
            Content = new Label { Text = "Point the camera at a QR code." };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        public void Scan(string text)
        {
            if (IsScanning) OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}

using Xamarin.Forms;

namespace Percorsi
{
    /// <summary>
    /// Image that zooms with Forms' own gestures: a pinch scales it and, when DoubleTapToZoomEnabled
    /// is set, a double tap toggles between the normal size and double size.
    /// </summary>
    public class ZoomableImage : Image
    {
        private const double MinScale = 1;
        private const double MaxScale = 4;

        public bool ZoomEnabled { get; set; }

        public bool DoubleTapToZoomEnabled { get; set; }

        public ZoomableImage()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var doubleTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTap.Tapped += (s, e) =>
            {
                if (ZoomEnabled && DoubleTapToZoomEnabled)
                    Scale = Scale > MinScale ? MinScale : 2 * MinScale;
            };
            GestureRecognizers.Add(doubleTap);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (ZoomEnabled && e.Status == GestureStatus.Running)
                Scale = System.Math.Min(MaxScale, System.Math.Max(MinScale, Scale * e.Scale));
        }
    }
}

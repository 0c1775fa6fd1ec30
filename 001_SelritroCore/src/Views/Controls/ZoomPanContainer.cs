using System;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Holds one view that the user can zoom with a pinch (from 1x up to MAX_SCALE) and, once
    /// zoomed, move with a pan. The content never leaves the container's bounds, and gesture
    /// recognizers added from XAML (a tap, for instance) work beside the pinch and the pan.
    /// </summary>
    public class ZoomPanContainer : ContentView
    {
        const double MIN_SCALE = 1;
        const double MAX_SCALE = 4;

        double currentScale = 1;
        double startScale = 1;
        double xOffset = 0;
        double yOffset = 0;

        public ZoomPanContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
            {
                return;
            }

            switch (e.Status)
            {
                case GestureStatus.Started:
                    // Scaling from the top-left corner lets the translation below keep the
                    // pinch origin under the fingers.
                    startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Clamp(currentScale, MIN_SCALE, MAX_SCALE);

                    // The pinch origin comes relative to the container; it is turned into a point
                    // of the content as it is drawn now (offset and scale included).
                    double renderedX = Content.X + xOffset;
                    double deltaX = renderedX / Width;
                    double deltaWidth = Width / (Content.Width * startScale);
                    double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    double renderedY = Content.Y + yOffset;
                    double deltaY = renderedY / Height;
                    double deltaHeight = Height / (Content.Height * startScale);
                    double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    Content.TranslationX = Clamp(targetX, -Content.Width * (currentScale - 1), 0);
                    Content.TranslationY = Clamp(targetY, -Content.Height * (currentScale - 1), 0);
                    Content.Scale = currentScale;
                    break;

                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // At 1x there is nothing outside the bounds to move to.
            if (Content == null || Content.Scale <= MIN_SCALE)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    Content.TranslationX = Clamp(xOffset + e.TotalX, -Content.Width * (Content.Scale - 1), 0);
                    Content.TranslationY = Clamp(yOffset + e.TotalY, -Content.Height * (Content.Scale - 1), 0);
                    break;

                case GestureStatus.Completed:
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    break;
            }
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}

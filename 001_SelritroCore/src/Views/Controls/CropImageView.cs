/*
 * Shows an image behind a square crop window that the user can pinch-zoom and pan, then converts
 * the window's position into a square rectangle in the source image's pixel units. A Grid holds
 * the image plus a front layer. That layer is a 3x3 grid whose centre cell is the window: four
 * dimmed covers surround it and four thin white lines sit inside it. The gesture handlers keep the
 * image translation clamped so the window stays covered. RefreshSize sizes the image and window
 * from the aspect ratio read from ImageSize when loading ends. GetCropRectangle then scales the
 * current translation and window size back to source pixels.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Crop image view.
    /// </summary>
    public class CropImageView : Grid, IDisposable
    {
        /// <summary>
        /// Two-way bindable source; its change callback resets zoom and pan before passing the new
        /// source to the inner image.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CropImageView), null, BindingMode.TwoWay, null, SourceChanged);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Selritro.Core.Views.Controls.CropImageView"/> class.
        /// </summary>
        public CropImageView()
        {
            // Initial window side, used until RefreshSize replaces it once an image has loaded.
            windowSize = 300;
            windowSizeRequest = windowSize;

            // Add pinch gesture recognizer.
            var pinchGesture = new PinchGestureRecognizer();
            // The recognizers sit on this Grid rather than on the image, so pinch origins are
            // relative to the whole control; the front layer is input-transparent so touches reach
            // it.
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            // Add pan gesture recognizer.
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGesture);

            // Set defaults.
            Scale = MIN_SCALE;
            TranslationX = TranslationY = 0;
            // A zero anchor makes scaling grow from the top-left corner, which the translation
            // clamping in the gesture handlers assumes.
            AnchorX = AnchorY = 0;
            topOffset = 0;
            leftOffset = 0;

            // Create image.
            image = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill
            };
            // Loading completion is detected here so the aspect ratio can be captured from
            // ImageSize.
            image.PropertyChanged += Image_PropertyChanged;

            // Create front layer.
            frontLayer = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                InputTransparent = true
            };

            // Defined rows.
            frontLayer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The fixed middle row and column form the square crop window; the star rows and
            // columns centre it within the control, matching the centred image.
            frontLayer.RowDefinitions.Add(new RowDefinition { Height = windowSize });
            frontLayer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Define columns.
            frontLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            frontLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = windowSize });
            frontLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Covers the top part of the front layer.
            var topCover = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.65,
                InputTransparent = true
            };
            Grid.SetRow(topCover, 0);
            Grid.SetColumnSpan(topCover, 3);

            // Covers the bottom part of the front layer.
            var bottomCover = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.65,
                InputTransparent = true
            };
            Grid.SetRow(bottomCover, 2);
            Grid.SetColumnSpan(bottomCover, 3);

            // Covers the left part of the front layer.
            var leftCover = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.65,
                InputTransparent = true
            };
            Grid.SetRow(leftCover, 1);
            Grid.SetColumn(leftCover, 0);

            // Covers the right part of the front layer.
            var rightCover = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.65,
                InputTransparent = true
            };
            Grid.SetRow(rightCover, 1);
            Grid.SetColumn(rightCover, 2);

            // Crop window border lines.
            var topSpacingView = new BoxView
            {
                BackgroundColor = Color.White,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 1
            };
            // The four border lines all share the window cell and are pushed to its edges by their
            // alignment options.
            Grid.SetRow(topSpacingView, 1);
            Grid.SetColumn(topSpacingView, 1);

            var bottomSpacingView = new BoxView
            {
                BackgroundColor = Color.White,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 1
            };
            Grid.SetRow(bottomSpacingView, 1);
            Grid.SetColumn(bottomSpacingView, 1);

            var leftSpacingView = new BoxView
            {
                BackgroundColor = Color.White,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 1
            };
            Grid.SetRow(leftSpacingView, 1);
            Grid.SetColumn(leftSpacingView, 1);

            var rightSpacingView = new BoxView
            {
                BackgroundColor = Color.White,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 1
            };
            Grid.SetRow(rightSpacingView, 1);
            Grid.SetColumn(rightSpacingView, 1);

            // Add children to grid.
            frontLayer.Children.Add(topCover);
            frontLayer.Children.Add(bottomCover);
            frontLayer.Children.Add(leftCover);
            frontLayer.Children.Add(rightCover);
            frontLayer.Children.Add(topSpacingView);
            frontLayer.Children.Add(bottomSpacingView);
            frontLayer.Children.Add(leftSpacingView);
            frontLayer.Children.Add(rightSpacingView);
            // Added after the image so the covers and border draw on top of it.
            Children.Add(image);
            Children.Add(frontLayer);
        }

        /// <summary>
        /// Gets or sets the window size request.
        /// </summary>
        /// <value>The window size request.</value>
        public double WindowSizeRequest
        {
            get
            {
                return windowSizeRequest;
            }

            set
            {
                windowSizeRequest = value;
                // Has no effect until an image has loaded, because RefreshSize checks
                // isImageLoaded first.
                RefreshSize(Width);
            }
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the size of the image.
        /// </summary>
        /// <value>The size of the image.</value>
        public Size ImageSize { get; set; }

        private static void SourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CropImageView cropImageView)
            {
                // A null source is ignored, so the previous image stays shown.
                if (!(newValue is null))
                {
                    cropImageView.xOffset = cropImageView.yOffset = 0;
                    cropImageView.RestoreScaleValues(false);
                    cropImageView.image.Source = newValue as ImageSource;
                }
            }
        }

        private void Image_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Image.IsLoadingProperty.PropertyName && !image.IsLoading)
            {
                isImageLoaded = true;
                // ImageSize must already hold the source's pixel size when loading finishes; the
                // ratio and later crop scaling are derived from it.
                originalWidth = ImageSize.Width;
                originalHeight = ImageSize.Height;
                originalRatio = originalWidth / originalHeight;
                if (Width > 0)
                {
                    // Skipped before the first layout pass; OnSizeAllocated will size the image
                    // then.
                    RefreshSize(Width);
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Window and image sizes depend on the allocated width, so they are recomputed before
            // the base layout runs.
            RefreshSize(width);
            base.OnSizeAllocated(width, height);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == IsVisibleProperty.PropertyName)
            {
                // Hiding the control resets zoom and pan and drops the image source, so it shows
                // nothing stale when made visible again.
                if (!IsVisible)
                {
                    xOffset = yOffset = 0;
                    RestoreScaleValues(false);
                    image.Source = null;
                }
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns the image to scale 1 with no translation and clears the stored offsets. When
        /// animate is true, 250 ms animations are started, but the properties are also set directly
        /// right after; every call in this file passes false.
        /// </summary>
        private void RestoreScaleValues(bool animate)
        {
            image.AnchorX = image.AnchorY = 0;
            if (animate)
            {
                image.ScaleTo(MIN_SCALE, 250, Easing.CubicInOut);
                image.TranslateTo(0, 0, 250, Easing.CubicInOut);
            }

            startScale = currentScale = MIN_SCALE;
            image.Scale = MIN_SCALE;
            image.TranslationX = 0;
            image.TranslationY = 0;
            xOffset = image.TranslationX;
            yOffset = image.TranslationY;
        }

        #region Zoom & Gestures

        /// <summary>
        /// Pinch and pan each set their active flag only on Started when the other is not active,
        /// so the two gestures never drive the image at the same time.
        /// </summary>
        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    if (!isPanActive)
                    {
                        // Store the current scale factor applied to the wrapped user interface element.
                        isPinchActive = true;
                        startScale = image.Scale;
                        image.AnchorX = 0;
                        image.AnchorY = 0;
                    }

                    break;

                case GestureStatus.Running:
                    if (isPinchActive)
                    {
                        // Calculate the scale factor to be applied.
                        currentScale += (e.Scale - 1) * startScale;
                        // e.Scale is the change since the previous update, so scale accumulates.
                        // For example, startScale 1 and e.Scale 1.05 add 0.05; the total is kept
                        // between 1 and 4.
                        currentScale = currentScale.Clamp(MIN_SCALE, MAX_SCALE);

                        // Compute scaled height and width for the wrapped user interface element.
                        double renderedX = image.X + xOffset;
                        // Converts the pinch origin from fractions of the control into fractions
                        // of the unscaled image, allowing for where the image is drawn and its
                        // current offset.
                        double deltaX = renderedX / Width;
                        double deltaWidth = Width / (image.Width * startScale);
                        double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                        double renderedY = image.Y + yOffset;
                        double deltaY = renderedY / Height;
                        double deltaHeight = Height / (image.Height * startScale);
                        double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                        // Calculate the transformed element pixel coordinates.
                        double targetX = xOffset - (originX * image.Width) * (currentScale - startScale);
                        // Shifts the translation by the growth in scale at the pinch point so that
                        // point stays roughly under the fingers.
                        double targetY = yOffset - (originY * image.Height) * (currentScale - startScale);

                        // Apply translation in the x-axis, based on target x-coordinate clamped to max and min values.
                        double maxX = ((currentScale * image.Width) - image.Width) + leftOffset;
                        // Clamps translation to [-maxX, leftOffset]. At leftOffset, the image's
                        // left edge meets the window's left edge. At -maxX, its right edge
                        // (translation + scale*width) lands at width - leftOffset, the window's
                        // right edge. Example: width 400, scale 2, leftOffset 50 gives the range
                        // [-450, 50].
                        image.TranslationX = Math.Min(leftOffset, Math.Max(-maxX, targetX));

                        // Apply translation in the y-axis, based on target y-coordinate clamped to max and min values.
                        double maxY = ((currentScale * image.Height) - image.Height) + topOffset;
                        // Same bound vertically, using topOffset.
                        image.TranslationY = Math.Min(topOffset, Math.Max(-maxY, targetY));

                        image.Scale = currentScale;
                    }

                    break;

                case GestureStatus.Completed:
                    if (isPinchActive)
                    {
                        // Store the translation delta's of the wrapped user interface element.
                        xOffset = image.TranslationX;
                        // Committing the final translation here makes the next gesture start from
                        // where this one left off.
                        yOffset = image.TranslationY;
                        isPinchActive = false;
                    }

                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    if (!isPinchActive)
                    {
                        // Store the start coordinates.
                        isPanActive = true;
                        // TotalX/TotalY are cumulative from the gesture start, so the start values
                        // are subtracted later to get the movement.
                        startX = e.TotalX;
                        startY = e.TotalY;
                        image.AnchorX = 0;
                        image.AnchorY = 0;
                    }

                    break;

                case GestureStatus.Running: // Translate and ensure we don't pan beyond the wrapped user interface element edges.
                    if (isPanActive)
                    {
                        double maxX = (image.Scale * image.Width) - image.Width + leftOffset;
                        // New translation = committed offset + finger movement, clamped with the
                        // same window-covering bounds as pinch, at the current scale.
                        image.TranslationX = Math.Min(leftOffset, Math.Max(-maxX, xOffset + e.TotalX - startX));
                        double maxY = (image.Scale * image.Height) - image.Height + topOffset;
                        image.TranslationY = Math.Min(topOffset, Math.Max(-maxY, yOffset + e.TotalY - startY));
                    }

                    break;

                case GestureStatus.Completed:
                    if (isPanActive)
                    {
                        // Store the translation applied during the pan.
                        xOffset = image.TranslationX;
                        yOffset = image.TranslationY;
                        isPanActive = false;
                    }

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Checks for modifications if any, and also refreshes the crop area size.
        /// </summary>
        private void RefreshSize(double width)
        {
            if (isImageLoaded)
            {
                // Landscape images get their height matched to the window and overflow sideways;
                // portrait and square ones get their width matched and overflow vertically.
                if (originalRatio > 1)
                {
                    // The image does not fit at the requested window height, so it is fitted to
                    // the control width instead and the window shrinks to the image height. For
                    // example, ratio 1.5, request 300 and width 400 give a 400x266.67 image, and
                    // the request itself drops to 266.67.
                    if (windowSizeRequest * originalRatio > width)
                    {
                        image.WidthRequest = width;
                        image.HeightRequest = image.WidthRequest / originalRatio;
                        windowSize = image.HeightRequest;
                        if (windowSize < windowSizeRequest)
                        {
                            windowSizeRequest = windowSize;
                            frontLayer.RowDefinitions[1].Height = windowSizeRequest;
                            frontLayer.ColumnDefinitions[1].Width = windowSizeRequest;
                        }
                    }
                    else
                    {
                        // Fits within the width. For example, ratio 1.5 and window 300 give a
                        // 450x300 image.
                        windowSize = windowSizeRequest;
                        image.HeightRequest = windowSize;
                        image.WidthRequest = windowSize * originalRatio;
                        frontLayer.RowDefinitions[1].Height = windowSize;
                        frontLayer.ColumnDefinitions[1].Width = windowSize;
                    }

                    // Horizontal gap between the image's left edge and the window's, at scale 1.
                    // With 450 and 300, it is 75.
                    leftOffset = Math.Floor((image.WidthRequest - windowSize) / 2);
                    topOffset = 0;
                }
                else
                {
                    // No width check here: the image is always as wide as the window. For example,
                    // ratio 0.75 and window 300 give a 300x400 image and a topOffset of floor(50)
                    // = 50.
                    windowSize = windowSizeRequest;
                    image.WidthRequest = windowSize;
                    image.HeightRequest = windowSize / originalRatio;
                    frontLayer.RowDefinitions[1].Height = windowSize;
                    frontLayer.ColumnDefinitions[1].Width = windowSize;
                    topOffset = Math.Floor((image.HeightRequest - windowSize) / 2);
                    leftOffset = 0;
                }
            }
        }

        /// <summary>
        /// Gets the crop rectangle.
        /// </summary>
        /// <returns>The crop rectangle.</returns>
        public RectangleD GetCropRectangle()
        {
            // Source pixels per on-screen unit at the current zoom. For example, originalWidth
            // 1200, image width 400 and scale 2 give 1.5.
            var ratio = originalWidth / (image.Width * image.Scale);
            // The window's left edge in screen units from the image's translated left edge, times
            // the ratio. With leftOffset 75 and TranslationX -100, that is 175*1.5 = 262.5, which
            // Math.Round's default to-even rounding makes 262.
            double left = Math.Round((-image.TranslationX + leftOffset) * ratio, 0);
            double top = Math.Round((-image.TranslationY + topOffset) * ratio, 0);
            // Width and height are the same, so the crop is always square.
            double size = Math.Round(windowSize * ratio, 0);
            var rect = new RectangleD
            {
                X = left,
                Y = top,
                Width = size,
                Height = size
            };

            return rect;
        }

        public void Dispose()
        {
            // Only the image's property-changed handler is detached here; the gesture handlers
            // stay subscribed.
            image.PropertyChanged -= Image_PropertyChanged;
        }

        #region Private fields

        private const double MIN_SCALE = 1.0;
        private const double MAX_SCALE = 4.0;
        /// <summary>
        /// startScale is the scale at pinch start; currentScale is the accumulated scale during the
        /// pinch.
        /// </summary>
        private double startScale, currentScale;
        private double startX, startY;
        /// <summary>
        /// Translation committed at the end of the last gesture or reset, used as the base for the
        /// next one.
        /// </summary>
        private double xOffset, yOffset;
        /// <summary>
        /// Distance from the image edge to the window edge at scale 1; it is also the upper limit
        /// of translation.
        /// </summary>
        private double topOffset, leftOffset;
        /// <summary>
        /// Only one of these is set at a time, because each gesture starts only if the other is not
        /// active.
        /// </summary>
        private bool isPanActive, isPinchActive;
        private double originalWidth, originalHeight, originalRatio;
        /// <summary>
        /// windowSize is the side in effect; windowSizeRequest is the wanted side, lowered by
        /// RefreshSize when a wide image cannot fit.
        /// </summary>
        private double windowSize, windowSizeRequest;
        private Image image;
        private bool isImageLoaded;
        private Grid frontLayer;
        #endregion
    }
}

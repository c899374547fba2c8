/*
 * Shows a shimmering placeholder in place of an image until the image stops loading or 1200 ms
 * pass, whichever comes first. Setting Source runs OnSourceChanged, which hides the image, assigns
 * the new source and keeps one loading listener on it. A separate loop sweeps the shimmer across
 * the control's width for as long as the control has a parent, and OnParentSet starts that loop
 * again after it has stopped.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;

namespace DalraVia.Controls
{
    public partial class SkeletonImage : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SkeletonImage),
                propertyChanged: OnSourceChanged);

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Keeps OnParentSet from starting a second sweep loop while one is still running.
        /// </summary>
        private bool _shimmering;
        private System.ComponentModel.PropertyChangedEventHandler? _imageLoading;

        public SkeletonImage()
        {
            InitializeComponent();
            StartShimmerAnimation();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // The shimmer ends once the control has left its page; putting it back starts it again.
            if (Parent is not null && !_shimmering)
                StartShimmerAnimation();
        }

        private async void StartShimmerAnimation()
        {
            _shimmering = true;
            do
            {
                // Jumps to the left edge at once (duration 0), then sweeps right over 1200 ms;
                // with a width of 300 it moves from -300 to 300.
                await ShimmerEffect.TranslateTo(-this.Width, 0, 0);
                await ShimmerEffect.TranslateTo(this.Width, 0, 1200, Easing.Linear);
            } while (Parent is not null);
            // The flag clears only after the last sweep ends, so a parent set during that sweep
            // keeps the same loop running.
            _shimmering = false;
        }

        private static async void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null source changes nothing, so the skeleton or image stays as it was.
            if (bindable is SkeletonImage control && newValue is ImageSource newSource)
            {
                control.SkeletonContainer.IsVisible = true;
                control.ActualImage.IsVisible = false;

                var imageLoaded = false;

                control.ActualImage.Source = newSource;

                // The previous source's listener goes, so one listener watches the image.
                control.ActualImage.PropertyChanged -= control._imageLoading;
                control.ActualImage.PropertyChanged += control._imageLoading = (s, e) =>
                {
                    if (e.PropertyName == nameof(Image.IsLoading) && !control.ActualImage.IsLoading)
                    {
                        imageLoaded = true;
                        control.SkeletonContainer.IsVisible = false;
                        control.ActualImage.IsVisible = true;
                    }
                };

                // Fallback: once the delay ends, the image is shown even if IsLoading never turned
                // false.
                await Task.Delay(1200);

                if (!imageLoaded)
                {
                    control.SkeletonContainer.IsVisible = false;
                    control.ActualImage.IsVisible = true;
                }
            }
        }
    }
}

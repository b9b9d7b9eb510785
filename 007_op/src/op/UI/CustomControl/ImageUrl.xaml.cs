/*
 * Shows a picture named by the Icon property as a URL or a local value. Each change of Icon starts
 * an asynchronous load into IconSource, with the image size taken from PixelHeight or, when that
 * is 0, from Height. A result whose Icon has since changed is dropped. Unloading cancels the token
 * and clears the picture and brush. A Loaded event after such an unload makes a fresh token and
 * loads the same Icon again. Load failures are logged as warnings rather than thrown.
 */
using opaccelerlib;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace op.UI.CustomControl
{
    /// <summary>
    /// ImageUrl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageUrl : UserControl
    {
        /// <summary>
        /// Cancelled on unload so loads started after that return early, until the control is loaded
        /// again; it is checked only before each load, not during it.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register("IconSource",
                                            typeof(ImageSource), typeof(ImageUrl), new PropertyMetadata(null));
        public ImageSource IconSource
        {
            get => (BitmapImage)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
                                        typeof(CornerRadius), typeof(ImageUrl), new PropertyMetadata(new CornerRadius(0, 0, 0, 0)));
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }


        /// <summary>
        /// The default "" raises no callback. A later change to an empty or whitespace value loads
        /// nothing and keeps the current picture.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon",
                typeof(string), typeof(ImageUrl), new PropertyMetadata("", GameIconOnSourceChanged));
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>
        /// Only the non-URL branch passes this flag to the loader; URL loads always pass false.
        /// </summary>
        public static readonly DependencyProperty LocalSourceProperty = DependencyProperty.Register("LocalSource",
typeof(bool), typeof(ImageUrl), new PropertyMetadata(false));
        public bool LocalSource
        {
            get => (bool)GetValue(LocalSourceProperty);
            set => SetValue(LocalSourceProperty, value);
        }

        public static readonly DependencyProperty DefaultIconProperty = DependencyProperty.Register("DefaultIcon",
typeof(string), typeof(ImageUrl), new PropertyMetadata(""));
        public string DefaultIcon
        {
            get => (string)GetValue(DefaultIconProperty);
            set => SetValue(DefaultIconProperty, value);
        }

        /// <summary>
        /// Example: with PixelHeight 0 and Height 48 the loader gets 48; with PixelHeight 96 it
        /// gets 96 whatever Height is.
        /// </summary>
        public static readonly DependencyProperty PixelHeightProperty = DependencyProperty.Register("PixelHeight",
typeof(int), typeof(ImageUrl), new PropertyMetadata(0));
        public int PixelHeight
        {
            get => (int)GetValue(PixelHeightProperty);
            set => SetValue(PixelHeightProperty, value);
        }

        /// <summary>
        /// As an async void handler, this method would raise any uncaught exception on the
        /// dispatcher, so the outer catch turns every failure into a logged warning.
        /// </summary>
        private static async void GameIconOnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d == null)
                {
                    return;
                }
                var storePath = System.IO.Path.Combine("images");
                // A d that is not an ImageUrl gives null here, and the member access that follows
                // throws into the outer catch.
                var imageUrl = await DispatcherHelper.UIDispatcher.InvokeAsync(() => d as ImageUrl);
                var val = e.NewValue?.ToString();
                if (!string.IsNullOrWhiteSpace(val))
                {
                    // URLs and local values go through the same loader and differ only in the
                    // LocalSource flag passed.
                    if (RegexHelper.IsUrl(val))
                    {
                        // The null-conditional check with ?? false treats a missing token as not
                        // cancelled.
                        if (imageUrl.cancellationTokenSource?.IsCancellationRequested ?? false)
                        {
                            return;
                        }
                        try
                        {
                            // The size argument falls back to Height, truncated to int, only when
                            // PixelHeight is 0.
                            var img = await ImageHelper.GetImageFromURL(storePath, val, imageUrl.DefaultIcon, false,false, 0,
                                imageUrl.PixelHeight == 0 ? (int)imageUrl.Height : imageUrl.PixelHeight);
                            // A load that ends after Icon has changed again leaves the newer picture.
                            if (val == imageUrl.Icon)
                            {
                                imageUrl.IconSource = img;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed load leaves IconSource at its previous value.
                            Log.Warning("get image from url->" + ex.Message);
                        }
                    }
                    else
                    {
                        if (imageUrl.cancellationTokenSource?.IsCancellationRequested ?? false)
                        {
                            return;
                        }
                        try
                        {
                            var img = await ImageHelper.GetImageFromURL(storePath, val, imageUrl.DefaultIcon, imageUrl.LocalSource,false, 0,
                                imageUrl.PixelHeight == 0 ? (int)imageUrl.Height : imageUrl.PixelHeight);
                            if (val == imageUrl.Icon)
                            {
                                imageUrl.IconSource = img;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("get image from url->" + ex.Message);
                        }
                    }
                }
                imageUrl = null;
            }
            catch (Exception ex)
            {
                Log.Warning("imageurl->" + ex.Message);
            }
        }

        public static readonly DependencyProperty ImageStretchProperty =
    DependencyProperty.Register(
        nameof(ImageStretch),
        typeof(Stretch),
        typeof(ImageUrl),
        new PropertyMetadata(Stretch.UniformToFill));

        public Stretch ImageStretch
        {
            get => (Stretch)GetValue(ImageStretchProperty);
            set => SetValue(ImageStretchProperty, value);
        }


        public ImageUrl()
        {
            this.InitializeComponent();
            this.Unloaded += ImageUrl_Unloaded;
            this.Loaded += ImageUrl_Loaded;
            // The token is created after the handlers are attached but before any Loaded can fire,
            // so the first Loaded sees an uncancelled token and does not reload.
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// A control loaded again after an unload (a tab shown again) gets a fresh token, its brush
        /// back and loads its icon again, which the unload cleared.
        /// </summary>
        private void ImageUrl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a token cancelled by Unloaded passes this test, so a plain first load never
            // causes a second load of the icon.
            if (cancellationTokenSource?.IsCancellationRequested ?? false)
            {
                cancellationTokenSource = new CancellationTokenSource();
                image.Background = iconBrush;
                // A change event with old value "" and the current Icon reruns the normal load
                // path; an empty Icon loads nothing.
                GameIconOnSourceChanged(this, new DependencyPropertyChangedEventArgs(IconProperty, "", Icon));
            }
        }

        private void ImageUrl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cancel only marks the token: loads already awaiting still finish, and later ones
            // stop at their check.
            cancellationTokenSource.Cancel();
            IconSource = null;
            image.Background = null;
            image.UpdateLayout();
        }
        ~ImageUrl()
        {
            // Runs on the finalizer thread, so the clear is posted to the control's dispatcher,
            // the only thread allowed to set the property.
            Dispatcher.BeginInvoke(() => { IconSource = null; });
        }
    }
}

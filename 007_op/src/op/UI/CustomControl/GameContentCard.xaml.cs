/*
 * Shows a game card whose text fields are dependency properties for binding. Setting GameIcon
 * starts an asynchronous icon load into IconSource, with a PC or mobile placeholder chosen by
 * GameDevice. Unloading clears the icon and the image brush. A later Loaded puts the brush back
 * and repeats the icon load, because the cleared brush marks that an unload happened. The
 * finalizer posts one more clear through the dispatcher.
 */
using opaccelerlib;
using System;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;

namespace op.UI.CustomControl
{
    /// <summary>
    /// GameContentCard.xaml 的交互逻辑
    /// </summary>
    public partial class GameContentCard : UserControl
    {
        public GameContentCard()
        {
            InitializeComponent();
            // Dropping the icon on unload lets a card leave the visual tree without keeping its
            // bitmap alive; loaded again, it takes its brush back and loads its icon again.
            this.Unloaded += GameContentCard_Unloaded;
            this.Loaded += GameContentCard_Loaded;
        }

        private void GameContentCard_Loaded(object sender, RoutedEventArgs e)
        {
            // Background is null only after Unloaded cleared it, so a load with the brush still
            // set does nothing here, and the icon then comes from the GameIcon change callback
            // alone.
            if (image.Background == null)
            {
                image.Background = iconBrush;
                // A made-up change event with old value null and the current GameIcon reuses the
                // normal load path. A null GameIcon takes the placeholder branch instead.
                GameIconOnSourceChanged(this, new DependencyPropertyChangedEventArgs(GameIconProperty, null, GameIcon));
            }
        }

        private void GameContentCard_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing IconSource drops the card's reference to the loaded image.
            IconSource = null;
            image.Background = null;
            // UpdateLayout forces a layout pass now rather than waiting for the next one.
            image.UpdateLayout();
        }

        ~GameContentCard()
        {
            // Finalizers run on the finalizer thread, while dependency properties may only be set
            // on the dispatcher thread; InvokeAsync posts the clear there without blocking
            // finalization.
            Dispatcher.InvokeAsync(() => { IconSource = null; });
        }

        public static readonly DependencyProperty MouseOverProperty =
            DependencyProperty.Register("MouseOver", typeof(bool),
                typeof(GameContentCard), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IconSourceProperty =
           DependencyProperty.Register("IconSource", typeof(ImageSource),
               typeof(GameContentCard), new PropertyMetadata());

        /// <summary>
        /// The change callback forwards to the instance method. A default value raises no change
        /// callback, so a card whose GameIcon is never set does not load an icon from here.
        /// </summary>
        public static readonly DependencyProperty GameIconProperty =
         DependencyProperty.Register("GameIcon", typeof(string),
             typeof(GameContentCard), new FrameworkPropertyMetadata("pack://application:,,,/op;component/Resources/mo_defaultgame.png",
            (s, e) => ((GameContentCard)s).GameIconOnSourceChanged(s, e)));



        /// <summary>
        /// A value of 1 selects the PC placeholder; every other value, including the default 0,
        /// selects the mobile one.
        /// </summary>
        public static readonly DependencyProperty GameDeviceProperty =
            DependencyProperty.Register("GameDevice", typeof(int),
             typeof(GameContentCard), new PropertyMetadata(0));

        public static readonly DependencyProperty PackageNameProperty =
            DependencyProperty.Register("PackageName", typeof(string),
             typeof(GameContentCard), new PropertyMetadata(""));

        public static readonly DependencyProperty GameTitleProperty =
            DependencyProperty.Register("GameTitle", typeof(string),
             typeof(GameContentCard), new PropertyMetadata(""));

        public static readonly DependencyProperty GameScoreProperty =
            DependencyProperty.Register("GameScore", typeof(string),
             typeof(GameContentCard), new PropertyMetadata(""));

        public static readonly DependencyProperty GameTagProperty =
            DependencyProperty.Register("GameTag", typeof(string),
             typeof(GameContentCard), new PropertyMetadata(""));
        public static readonly DependencyProperty GameOPTypeProperty =
            DependencyProperty.Register("GameOPType", typeof(string),
             typeof(GameContentCard), new PropertyMetadata(""));

        public bool MouseOver
        {
            get => (bool)GetValue(MouseOverProperty);
            set => SetValue(MouseOverProperty, value);
        }
        public ImageSource IconSource
        {
            get => (ImageSource)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public string GameIcon
        {
            get => (string)GetValue(GameIconProperty);
            set => SetValue(GameIconProperty, value);
        }

        private async void GameIconOnSourceChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            // Path.Combine with one part returns "images" unchanged, so the cache location is a
            // relative path.
            string cachePath = System.IO.Path.Combine("images");
            // GameDevice is read when the icon changes. A GameDevice set after GameIcon therefore
            // does not change the placeholder already chosen for that load.
            string gamepic = GameDevice == 1 ? "pack://application:,,,/op;component/Resources/pc_defaultgame.png" : "pack://application:,,,/op;component/Resources/mo_defaultgame.png";
            if (e.NewValue != null)
            {
                // The property callback runs on the UI thread, and the await resumes on that same
                // context, so IconSource can be set directly after it.
                var img = await ImageHelper.GetImageFromURL(cachePath, e.NewValue?.ToString(), gamepic, false, false);
                // A slow earlier load that finishes after GameIcon has changed again is dropped, so
                // it cannot overwrite the newer icon.
                if (Equals(e.NewValue, GameIcon))
                {
                    IconSource = img;
                }
            }
            else
            {
                // A null icon fills in the placeholder only when nothing is shown; a card already
                // showing an icon keeps it.
                if (((GameContentCard)s).IconSource == null)
                {
                    // Background priority lets the placeholder be set after pending
                    // higher-priority dispatcher work such as layout and input.
                    DispatcherHelper.UIDispatcher.InvokeAsync(() => { ((GameContentCard)s).IconSource = ImageHelper.GetImageFromResource(gamepic); }, System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        public int GameDevice
        {
            get => (int)GetValue(GameDeviceProperty);
            set => SetValue(GameDeviceProperty, value);
        }

        public string PackageName
        {
            get => (string)GetValue(PackageNameProperty);
            set => SetValue(PackageNameProperty, value);
        }

        public string GameTitle
        {
            get => (string)GetValue(GameTitleProperty);
            set => SetValue(GameTitleProperty, value);
        }

        public string GameScore
        {
            get => (string)GetValue(GameScoreProperty);
            set => SetValue(GameScoreProperty, value);
        }

        public string GameTag
        {
            get => (string)GetValue(GameTagProperty);
            set => SetValue(GameTagProperty, value);
        }

        public string GameOPType
        {
            get => (string)GetValue(GameOPTypeProperty);
            set => SetValue(GameOPTypeProperty, value);
        }

    }
}

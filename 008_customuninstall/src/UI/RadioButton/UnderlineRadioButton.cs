/*
 * Extends a radio button with properties for its template: a flag for showing content, an icon
 * path, visibility of a handle, icon and underline, underline thickness, and a background brush.
 * The class never reads these values itself, so they take effect only through bindings in the
 * template. Each new IconImage value is checked by opening its resource stream. A Button named
 * handle in the template, if present, has its clicks forwarded as HandleEvent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace custom_uninstall.UI.RadioButton
{
    public class UnderlineRadioButton : System.Windows.Controls.RadioButton
    {
        /// <summary>
        /// Content区域是否显示Content内容
        /// </summary>
        public static readonly DependencyProperty ContentPresenterableProperty = DependencyProperty.Register(
                                                           "ContentPresenterable", typeof(bool), typeof(UnderlineRadioButton),
                                                           new PropertyMetadata(true));

        public bool ContentPresenterable
        {
            get { return (bool)GetValue(ContentPresenterableProperty); }
            set { SetValue(ContentPresenterableProperty, value); }
        }

        /// <summary>
        /// The empty default skips the check in ImageSourceChanged. AffectsRender invalidates
        /// rendering on each change.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty = DependencyProperty.Register(
                                                       "IconImage", typeof(string), typeof(UnderlineRadioButton),
                                                       new FrameworkPropertyMetadata(
                                                           "",
                                                           FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)
                                                           )
                                                       );
        
        public string IconImage
        {
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }   
        }
        /// <summary>
        /// The stream is opened only to check the path, and closed again: an invalid Uri or a
        /// missing resource throws while the property is being set. Relative strings throw in the
        /// Uri constructor.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject sender,

DependencyPropertyChangedEventArgs e)

        {
            string imagesource = (string)e.NewValue;

            // Null and empty strings skip the resource lookup, so resetting the icon does not
            // throw.
            if (!string.IsNullOrEmpty(imagesource))

            {

                // The ?. skips Dispose when no stream info comes back; the stream itself is never
                // read.
                Application.GetResourceStream(new Uri(imagesource))?.Stream.Dispose();

            }            

        }

        /// <summary>
        /// Without an explicit default this starts as Visible, the zero value of Visibility.
        /// </summary>
        public static readonly DependencyProperty HandleVisibilityProperty = DependencyProperty.Register(
                                                           "HandleVisibility", typeof(Visibility), typeof(UnderlineRadioButton),
                                                           new PropertyMetadata());

        public Visibility HandleVisibility
        {
            get { return (Visibility)GetValue(HandleVisibilityProperty); }
            set { SetValue(HandleVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The lookup runs on each template application. A template with no element named
            // handle, or one that is not a Button, means HandleEvent is never raised.
            System.Windows.Controls.Button btn = Template.FindName("handle", this) as System.Windows.Controls.Button;
            if (btn != null)
            {
                // Subscribers receive the inner Button as sender, not this radio button, together
                // with that Button's click args.
                btn.Click += (s, e) => { OnHandleEvent(s, e); };
            }
        }
        public delegate void HandleEventDelegate(object sender, RoutedEventArgs e);//自定义委托
        public event HandleEventDelegate HandleEvent;//自定义事件 
        /// <summary>
        /// Called only from the template button's Click. A derived class can override this to act
        /// before or instead of the subscribers.
        /// </summary>
        protected virtual void OnHandleEvent(object sender, RoutedEventArgs e)
        {
            if (HandleEvent != null)
            {
                HandleEvent(sender, e);
            }
        }

        /// <summary>
        /// The default brush is created once at registration, so every instance shares the same
        /// default brush object.
        /// </summary>
        public static readonly DependencyProperty RadioButtonBackgroundProperty = DependencyProperty.Register(
                                                           "RadioButtonBackground", typeof(Brush), typeof(UnderlineRadioButton),
                                                           new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public Brush RadioButtonBackground
        {
            get { return (Brush)GetValue(RadioButtonBackgroundProperty); }
            set { SetValue(RadioButtonBackgroundProperty, value); }
        }

        /// <summary>
        /// Collapsed by default, so the icon stays hidden even when IconImage has a value, until
        /// this is set.
        /// </summary>
        public static readonly DependencyProperty IconImageVisibilityProperty = DependencyProperty.Register(
                                                      "IconImageVisibility", typeof(Visibility), typeof(UnderlineRadioButton),
                                                      new PropertyMetadata(Visibility.Collapsed));

        public Visibility IconImageVisibility
        {
            get { return (Visibility)GetValue(IconImageVisibilityProperty); }
            set { SetValue(IconImageVisibilityProperty, value); }
        }

        public static readonly DependencyProperty BottomLineVisibilityProperty = DependencyProperty.Register(
                                                               "BottomLineVisibility", typeof(Visibility), typeof(UnderlineRadioButton),
                                                               new PropertyMetadata(Visibility.Visible));

        public Visibility BottomLineVisibility
        {
            get { return (Visibility)GetValue(BottomLineVisibilityProperty); }
            set { SetValue(BottomLineVisibilityProperty, value); }
        }

        /// <summary>
        /// The cast is required: a bare 1 would box as int, and registration rejects a default that
        /// does not match the double property type.
        /// </summary>
        public static readonly DependencyProperty BottomLineThicknessProperty = DependencyProperty.Register(
                                                              "BottomLineThickness", typeof(double), typeof(UnderlineRadioButton),
                                                              new PropertyMetadata((double)1));

        public double BottomLineThickness
        {
            get { return (double)GetValue(BottomLineThicknessProperty); }
            set { SetValue(BottomLineThicknessProperty, value); }
        }
    }
}

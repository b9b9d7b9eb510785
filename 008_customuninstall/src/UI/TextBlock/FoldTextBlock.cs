/*
 * A text block with a fold toggle. Clicking the "moreBtn" label flips IsFold and the button
 * caption. Unfolding saves the current MaxHeight in LastHeight and lifts the cap to 9999; folding
 * restores the saved cap. Setting new Text calls Reset, which returns the control to the folded
 * state.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace custom_uninstall.UI.TextBlock
{
    public class FoldTextBlock : UserControl
    {
        public static readonly DependencyProperty TextMaxHeightProperty =
            DependencyProperty.Register("TextMaxHeight", typeof(double), typeof(FoldTextBlock), new PropertyMetadata(9550.0));

        public static readonly DependencyProperty TextMinHeightProperty =
            DependencyProperty.Register("TextMinHeight", typeof(double), typeof(FoldTextBlock), new PropertyMetadata(150d));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FoldTextBlock), new PropertyMetadata("", new PropertyChangedCallback((d,e)=>
            {
                Reset(d);
            })));

        public static readonly DependencyProperty IsFoldProperty =
            DependencyProperty.Register("IsFold", typeof(bool), typeof(FoldTextBlock), new PropertyMetadata(true));

        public static readonly DependencyProperty MoreButtonTextProperty =
            DependencyProperty.Register("MoreButtonText", typeof(string), typeof(FoldTextBlock), new PropertyMetadata("阅读详细信息"));

        public double TextMaxHeight
        {
            get { return (double)GetValue(TextMaxHeightProperty); }
            set { SetValue(TextMaxHeightProperty, value); }
        }

        public double TextMinHeight
        {
            get { return (double)GetValue(TextMinHeightProperty); }
            set { SetValue(TextMinHeightProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsFold
        {
            get { return (bool)GetValue(IsFoldProperty); }
            set { SetValue(IsFoldProperty, value); }
        }

        public string MoreButtonText
        {
            get { return (string)GetValue(MoreButtonTextProperty); }
            set { SetValue(MoreButtonTextProperty, value); }
        }

        private Label MoreBtn { get; set; }
        private System.Windows.Controls.TextBlock ContentText { get; set; }
        private ScrollViewer scrollViewer { get; set; }
        private RowDefinition rd { get; set; }

        /// <summary>
        /// Example: MaxHeight is 200 and the user unfolds, so LastHeight becomes 200 and MaxHeight
        /// becomes 9999. If new Text arrives then, MaxHeight goes back to 200 and IsFold becomes
        /// true. While LastHeight is still 0, meaning the control was never unfolded, MaxHeight is
        /// left alone.
        /// </summary>
        public static void Reset(DependencyObject d)
        {
            if (d == null || !(d is FoldTextBlock))
                return;

            var input = (FoldTextBlock)d;

            if (input.LastHeight != 0)
            {
                input.MaxHeight = input.LastHeight;
            }

            input.MoreButtonText = "阅读详细信息";
            input.IsFold = true;
        }

        private double LastHeight = 0;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            MoreBtn = GetTemplateChild("moreBtn") as Label;
            rd = GetTemplateChild("rd_text") as RowDefinition;


            // The template must have a Label named "moreBtn". Otherwise MoreBtn is null and this
            // subscription throws.
            MoreBtn.MouseLeftButtonDown += (s, e) =>
            {
                IsFold = !IsFold;
                MoreButtonText = IsFold ? "阅读详细信息" : "阅读更少信息";

                if (!IsFold)
                {
                    // The saved value is what the fold branch below and Reset later put back, so
                    // it has to be taken before MaxHeight is overwritten.
                    LastHeight = MaxHeight;
                    MaxHeight = 9999;
                    return;
                }
                MaxHeight = LastHeight;
            };
        }
    }
}

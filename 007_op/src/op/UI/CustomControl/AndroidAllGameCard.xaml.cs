/*
 * A game card that exposes its mouse-over flag, score, install status and tag as bindable
 * properties. When the pointer enters, an overflowing title swaps its static text for the animated
 * copy via the base card's animation. Leaving the card always puts the static text back and stops
 * the animation.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace op.UI.CustomControl
{
    public partial class AndroidAllGameCard : BaseGameCard
    {

        /// <summary>
        /// Registered with a false default, while the three string properties default to an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty MouseOverProperty = DependencyProperty.Register("MouseOver", typeof(bool), typeof(AndroidAllGameCard), new PropertyMetadata(false));
        public bool MouseOver { get { return (bool)GetValue(MouseOverProperty); } set { SetValue(MouseOverProperty, value); } }
        public static readonly DependencyProperty GameScoreProperty = DependencyProperty.Register("GameScore", typeof(string), typeof(AndroidAllGameCard), new PropertyMetadata(""));
        public string GameScore { get { return (string)GetValue(GameScoreProperty); } set { SetValue(GameScoreProperty, value); } }
        public static readonly DependencyProperty InstallStatusProperty = DependencyProperty.Register("InstallStatus", typeof(string), typeof(AndroidAllGameCard), new PropertyMetadata(""));
        public string InstallStatus { get { return (string)GetValue(InstallStatusProperty); } set { SetValue(InstallStatusProperty, value); } }

        public static readonly DependencyProperty GameTagProperty = DependencyProperty.Register("GameTag", typeof(string), typeof(AndroidAllGameCard), new PropertyMetadata(""));
        public string GameTag { get { return (string)GetValue(GameTagProperty); } set { SetValue(GameTagProperty, value); } }

        public AndroidAllGameCard()
        {
            InitializeComponent();
        }
        private void androidAllGameCard_MouseEnter(object sender, MouseEventArgs e)
        {
            // Animates only when the text overflows its panel: a 180-wide text in a 150-wide panel
            // animates, while a 120-wide one stays static.
            if (textAnimation.ActualWidth > panel_Text.ActualWidth)
            {
                textnormal.Visibility = Visibility.Collapsed;
                StartAnimation(textAnimation, panel_Text);
            }
        }

        private void androidAllGameCard_MouseLeave(object sender, MouseEventArgs e)
        {
            // Runs unconditionally, so leaving also resets cards whose enter handler never started
            // an animation.
            textnormal.Visibility = Visibility.Visible;
            StopAnimation();
        }
    }
}

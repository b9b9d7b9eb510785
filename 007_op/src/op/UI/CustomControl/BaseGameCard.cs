using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace op.UI.CustomControl
{
    /// <summary>
    /// Base of the game cards in AutoPaging strips: the strip tells each card whether it is in view, and a card
    /// can run its title as a marquee.
    /// </summary>
    public class BaseGameCard : UserControl
    {
        private TextBlock m_MarqueeText;
        private Canvas m_MarqueePanel;

        public bool IsInViewport
        {
            get { return (bool)GetValue(IsInViewportProperty); }
            set { SetValue(IsInViewportProperty, value); }
        }

        public static readonly DependencyProperty IsInViewportProperty =
            DependencyProperty.Register("IsInViewport", typeof(bool), typeof(BaseGameCard), new PropertyMetadata(false));

        /// <summary>
        /// Shows the panel and slides the text, wider than the panel, to its end and back, until stopped.
        /// </summary>
        public void StartAnimation(TextBlock text, Canvas panel)
        {
            StopAnimation();
            m_MarqueeText = text;
            m_MarqueePanel = panel;
            panel.Visibility = Visibility.Visible;
            var distance = text.ActualWidth - panel.ActualWidth;
            text.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(0, -distance, TimeSpan.FromMilliseconds(distance * 20))
            {
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
            });
        }

        /// <summary>
        /// Stops the marquee, puts the text back at its start and hides its panel.
        /// </summary>
        public void StopAnimation()
        {
            if (m_MarqueeText == null)
                return;
            m_MarqueeText.BeginAnimation(Canvas.LeftProperty, null);
            Canvas.SetLeft(m_MarqueeText, 0);
            m_MarqueePanel.Visibility = Visibility.Hidden;
            m_MarqueeText = null;
            m_MarqueePanel = null;
        }
    }
}

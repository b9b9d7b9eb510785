/*
 * Reports whether its text overflows the rendered area under trimming. When IsScrollAnimation
 * turns on, it removes trimming, widens itself to the full text width and loops a storyboard that
 * slides the text left to show the hidden end, then back. Trim detection runs in GetLayoutClip on
 * each arrange and stores the unconstrained measure in NeedSize. StartAnimation uses NeedSize for
 * both the width and the scroll distance. The storyboard is built once, and its key frames are
 * fixed on the first start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace custom_uninstall.UI.TextBlock
{
    /// <summary>
    /// 用来判断是否裁切、滚动
    /// </summary>
    public class TextBlockEx : System.Windows.Controls.TextBlock
    {
        // Using a DependencyProperty as the backing store for IsTextTrimmed.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsTextTrimmedProperty = DependencyProperty.Register("IsTextTrimmed", typeof(bool), typeof(System.Windows.Controls.TextBlock), new PropertyMetadata(false));

        public bool IsTextTrimmed
        {
            get { return (bool)GetValue(IsTextTrimmedProperty); }
            private set { SetValue(IsTextTrimmedProperty, value); }
        }

        /// <summary>
        /// Created on the first StartAnimation and kept afterwards; StopAnimation only stops it.
        /// </summary>
        private Storyboard animation;
        // Using a DependencyProperty as the backing store for IsScrollAnimation.  This enables animation, styling, binding, etc...

        public static readonly DependencyProperty IsScrollAnimationProperty =
            DependencyProperty.Register("IsScrollAnimation", typeof(bool), typeof(System.Windows.Controls.TextBlock), new PropertyMetadata(false, (s, e) =>
            {
                // Turning the flag on takes the current visual parent, which hosts the name scope
                // and runs the storyboard. Turning it off restores trimming and automatic width.
                if (e.NewValue != null && (bool)e.NewValue == true)
                {
                    DependencyObject grid = VisualTreeHelper.GetParent(s);
                    ((TextBlockEx)s).StartAnimation((FrameworkElement)grid);
                }
                else
                    ((TextBlockEx)s).StopAnimation();
            }));

        public bool IsScrollAnimation
        {
            get { return (bool)GetValue(IsScrollAnimationProperty); }
            set { SetValue(IsScrollAnimationProperty, value); }
        }

        public System.Windows.Size NeedSize
        {
            get;
            private set;
        }

        /// <summary>
        /// The clip query runs during arrange, so IsTextTrimmed and NeedSize are refreshed after
        /// each layout pass.
        /// </summary>
        protected override System.Windows.Media.Geometry GetLayoutClip(System.Windows.Size layoutSlotSize)
        {
            IsTextTrimmed = GetIsTrimming();
            return base.GetLayoutClip(layoutSlotSize);
        }

        private bool GetIsTrimming()
        {
            // Don't support TextTrimming = None because the text is cut-off, but no ellipsis is there 
            if (TextTrimming == TextTrimming.None)
                return false;

            if (TextWrapping == TextWrapping.NoWrap)
            {
                // For NoWrap text, width is unlimited at the rendered height. For example, a
                // rendered width of 100 with text needing 160 sets NeedSize.Width to 160 and
                // reports trimmed.
                Size neededSize = new Size(double.MaxValue, this.RenderSize.Height);

                this.NeedSize = this.MeasureOverride(neededSize);

                if (NeedSize.Width > this.RenderSize.Width)
                {
                    // We need to refresh our own measurement now that the TextBlock 
                    // was temporarily allowed a bigger area. 
                    this.MeasureOverride(this.RenderSize);
                    return true;
                }
            }
            else
            {
                // For wrapping text, the rendered width is kept and height is unlimited, so
                // overflow shows up as extra lines.
                Size neededSize = new Size(this.RenderSize.Width, double.MaxValue);

                this.NeedSize = this.MeasureOverride(neededSize);

                if (NeedSize.Height > this.RenderSize.Height)
                {
                    // We need to refresh our own measurement now that the TextBlock 
                    // was temporarily allowed a bigger area. 
                    this.MeasureOverride(this.RenderSize);
                    return true;
                }
            }

            return false;
        }

        protected Storyboard CreateAnimation()
        {
            if (animation != null)
                return animation;
            TranslateTransform translateTransform = new TranslateTransform();
            this.RenderTransform = translateTransform;

            DoubleAnimationUsingKeyFrames animationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            // RegisterName uses the nearest name scope above this element. StartAnimation creates
            // that scope on the parent just before this call, so Begin(parent) can resolve the
            // name.
            RegisterName("AnimatedTranslateTransform", translateTransform);
            animationUsingKeyFrames.RepeatBehavior = RepeatBehavior.Forever;

            // All five frames start at value 0. StartAnimation overwrites the values and times of
            // frames 1 to 4, while frame 0 stays at 0 s.
            SplineDoubleKeyFrame keyFrame1 = new SplineDoubleKeyFrame();
            keyFrame1.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
            keyFrame1.Value = 0;

            SplineDoubleKeyFrame keyFrame2 = new SplineDoubleKeyFrame();
            keyFrame2.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.900));
            keyFrame2.Value = 0;

            SplineDoubleKeyFrame keyFrame3 = new SplineDoubleKeyFrame();
            keyFrame3.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.900));
            keyFrame3.Value = 0;

            SplineDoubleKeyFrame keyFrame4 = new SplineDoubleKeyFrame();
            keyFrame4.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1.850));
            keyFrame4.Value = 0;

            SplineDoubleKeyFrame keyFrame5 = new SplineDoubleKeyFrame();
            keyFrame5.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2.200));
            keyFrame5.Value = 0;

            animationUsingKeyFrames.KeyFrames.Add(keyFrame1);
            animationUsingKeyFrames.KeyFrames.Add(keyFrame2);
            animationUsingKeyFrames.KeyFrames.Add(keyFrame3);
            animationUsingKeyFrames.KeyFrames.Add(keyFrame4);
            animationUsingKeyFrames.KeyFrames.Add(keyFrame5);

            Storyboard.SetTargetName(animationUsingKeyFrames, "AnimatedTranslateTransform");
            Storyboard.SetTargetProperty(animationUsingKeyFrames, new PropertyPath(TranslateTransform.XProperty));

            animation = new Storyboard();
            animation.Children.Add(animationUsingKeyFrames);

            return animation;
        }

        /// <summary>
        /// Key frame values are set only on the first start, so a later change in text or width
        /// keeps the old scroll distance. An empty Text gives perLen 0.
        /// </summary>
        protected void StartAnimation(FrameworkElement parent)
        {
            if (animation == null)
            {
                NameScope.SetNameScope(parent, new NameScope());
                // This is the average character width. For example, ActualWidth 100 with 20
                // characters gives perLen 5, used as a one-character overshoot.
                double perLen = this.Text.Length == 0 ? 0 : this.ActualWidth / this.Text.Length;
                animation = CreateAnimation();
                Timeline timeline = animation?.Children.FirstOrDefault(a => a is DoubleAnimationUsingKeyFrames);
                if (timeline != null && timeline is DoubleAnimationUsingKeyFrames)
                {
                    // ActualWidth is read before Width is widened below, so it is still the
                    // visible width. The frames slide left past the text end by perLen, go back to
                    // 0, go right by perLen, then return to 0. With NeedSize.Width 160,
                    // ActualWidth 100 and perLen 5, frame 1 gets -65.
                    SetDoubleAnimationUsingKeyFrames(-(NeedSize.Width - this.ActualWidth + perLen), 1, timeline);
                    SetDoubleAnimationUsingKeyFrames(0, 2, timeline);
                    SetDoubleAnimationUsingKeyFrames(perLen, 3, timeline);
                    SetDoubleAnimationUsingKeyFrames(0, 4, timeline);
                }
            }

            // With trimming off and the full text width set, the whole string renders, and the
            // transform shifts it within the parent.
            this.TextTrimming = TextTrimming.None;
            this.Width = NeedSize.Width;

            // The parent is the containing object, so the target name resolves in the parent's
            // name scope.
            animation?.Begin(parent);
        }

        private void StopAnimation()
        {
            this.TextTrimming = TextTrimming.CharacterEllipsis;
            // NaN removes the fixed width and restores automatic sizing.
            this.Width = double.NaN;
            animation?.Stop();
        }

        private void SetDoubleAnimationUsingKeyFrames(double value, int index, Timeline obj)
        {
            if (obj == null || (!(obj is DoubleAnimationUsingKeyFrames)))
                return;

            // The speed is in pixels per millisecond, so time is distance divided by speed. For
            // example, 65 px takes about 1463 ms.
            const double speed = 0.04444;
            var time = 0.0;
            var keyFrameAnimation = obj as DoubleAnimationUsingKeyFrames;
            if (keyFrameAnimation.KeyFrames.Count <= index)
                return;
            if (index == 0)
                time = Math.Abs(value) / speed;
            else
            {
                // Each frame's time is the previous frame's time plus its own travel time, so
                // frames must be set in increasing index order. Frame 1 at -65 lands near 1463 ms,
                // and frame 2 back at 0 lands near 2925 ms.
                time = Math.Abs(value - keyFrameAnimation.KeyFrames[index - 1].Value) / speed;
                time += keyFrameAnimation.KeyFrames[index - 1].KeyTime.TimeSpan.TotalMilliseconds;
            }

            keyFrameAnimation.KeyFrames[index].Value = value;
            keyFrameAnimation.KeyFrames[index].KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(time));

        }
    }
}

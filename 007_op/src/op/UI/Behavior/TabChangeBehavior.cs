/*
 * Animates the content of a newly selected tab in a TabControl. Moving to a higher index slides
 * the content in from above (or from the right when horizontal), and moving lower slides it in
 * from the other side, while its opacity fades from 0 to 1. The direction comes from comparing the
 * new index with the index recorded after the previous change. The last storyboard is kept so that
 * ContentUnload, when hooked to a content's Unloaded event, can act on it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace op.UI.Behavior
{
    public class TabChangeBehavior : Behavior<TabControl>
    {
        /// <summary>
        /// Starts at 1, so a first selection of index 0 counts as moving back and a first selection
        /// of index 1 plays no animation; a first selection of index 2 slides in from above.
        /// </summary>
        private int _lastSelectedIndex = 1;
        ///<summary>
        ///动画方向，横向或者纵向
        ///</summary>
        public Orientation MoveOrientation { get; set; } = Orientation.Vertical;

        ///<summary>
        ///最后执行的动画，用于恢复
        ///</summary>
        private Storyboard _lastStoryboard;
        protected override void OnAttached()
        {
            AssociatedObject.SelectionChanged += SelectionChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= SelectionChanged;
        }

        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as a ListBox inside a tab,
            // and those are ignored here so they neither animate nor change the recorded index;
            // the exact type test also skips subclasses of TabControl.
            if (AssociatedObject == null || e.Source.GetType() != typeof(TabControl))
            {
                return;
            }
            if ((AssociatedObject.SelectedItem is TabItem selectedTab) && selectedTab.Content is FrameworkElement selectContent)
            {
                if (AssociatedObject.SelectedIndex > _lastSelectedIndex)
                {
                    // In the vertical case the content starts 200 units higher through a negative
                    // top margin; in the horizontal case a left margin of 200 starts it to the
                    // right. Either way it animates back to its current margin.
                    var from = MoveOrientation == Orientation.Vertical ? new Thickness(0, -200, 0, 0) : new Thickness(200, 0, 0, 0);
                    _lastStoryboard = CreateAnimation(from, selectContent.Margin);
                    // The storyboard is made controllable so that ContentUnload can seek and
                    // resume it later.
                    _lastStoryboard.Begin(selectContent, true);
                }
                // Reselecting the same index matches neither branch, so no animation plays.
                if (AssociatedObject.SelectedIndex < _lastSelectedIndex)
                {
                    //已选择的内容上滑
                    var from = MoveOrientation == Orientation.Vertical ? new Thickness(0, 200, 0, 0) : new Thickness(0, 0, 200, 0);
                    _lastStoryboard = CreateAnimation(from, selectContent.Margin);
                    _lastStoryboard.Begin(selectContent, true);
                }
            }
            // The index is recorded even when the item is not a TabItem with FrameworkElement
            // content, so direction stays correct for the next change.
            _lastSelectedIndex = AssociatedObject.SelectedIndex;
        }
        /// <summary>
        /// Margin moves over 0.25 s with circular ease-out, while opacity reaches 1 after 0.15 s.
        /// The animations name no target element, so the element passed to Begin becomes their
        /// target.
        /// </summary>
        Storyboard CreateAnimation(Thickness from, Thickness to)
        {
            var sb = new Storyboard();
            var marginAnimation = new ThicknessAnimation(from, to, TimeSpan.FromSeconds(0.25))
            {
                EasingFunction = new CircleEase() { EasingMode = EasingMode.EaseOut }
            };
            var opacityAnimation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.15));
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            sb.Children.Add(marginAnimation);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
            sb.Children.Add(opacityAnimation);
            return sb;
        }

        /// <summary>
        /// Returns the tab's content only when the item is a TabItem whose content is a
        /// FrameworkElement, otherwise null.
        /// </summary>
        FrameworkElement GetTabContent(object tabItem)
        {
            if (tabItem is TabItem tab)
            {
                if (tab.Content is FrameworkElement content)
                {
                    return content;
                }
            }
            return null;
        }

        /// <summary>
        /// Seek and Resume affect only the clock started by Begin on the same element, so they do
        /// nothing when the sender is a different element. The handler removes itself, so it runs
        /// once per subscription.
        /// </summary>
        public void ContentUnload(object sender, RoutedEventArgs e)
        {
            FrameworkElement? content = null;
            if (sender is FrameworkElement fe)
            {
                content = fe;
            }
            if (_lastStoryboard != null)
            {
                _lastStoryboard.AutoReverse = true;
                _lastStoryboard.Seek(TimeSpan.FromSeconds(0.25));
                _lastStoryboard.Resume(content);
            }
            // A sender that is not a FrameworkElement leaves content null, and the null-forgiving
            // access then throws.
            content!.Unloaded -= ContentUnload;
        }
    }
}

/*
 * Shows a horizontal strip of item cards one page at a time. ItemSources is bound into the inner
 * items panel, and the control's width decides how many columns fit. The page commands move a
 * first-visible index and animate the scroll viewer's offset to match. Changes to the item view or
 * to ColumnShowCount recompute the first index, the scroll position, the CanPageUp/CanPageDown
 * flags and which BaseGameCard children count as in the viewport. The first index is always
 * updated before the offset is derived from it, and the flags and viewport marks follow. Paging
 * and non-empty source changes are announced through tunnelling routed events, or for a
 * GameTypeViewModel parent through its command.
 */
using CommunityToolkit.Mvvm.Input;
using op.MVVM;
using op.MVVM.Model;
using op.UI.ExScrollBar;
using opaccelerlib;
using opaccelerlib.NetService.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace op.UI.CustomControl
{
    /// <summary>
    /// AutoPaging.xaml 的交互逻辑
    /// </summary>
    public partial class AutoPaging : System.Windows.Controls.UserControl
    {
        public AutoPaging()
        {
            // The commands are plain properties without change notice, so they are created before
            // InitializeComponent: the page buttons' bindings read them once when the XAML loads.
            JumpGameInfoDetailCommand = new RelayCommand<OPGameBaseInfo>(JumpGameInfoDetail);
            // The page-up button always pages with GoBack; PageUp itself returns early while
            // CanPageUp is false.
            PageUpCommand = new RelayCommand(() =>
            {
                PageUp(PageControlEnum.GoBack);
            });
            PageDownCommand = new RelayCommand(PageDown);
            InitializeComponent();
            // In the designer the load handlers are never created.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // Handlers are attached through WeakEventManager, so backGrid holds them weakly rather
            // than as plain event delegates.
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(backGrid, "Loaded", delegate
            {
                // Once loaded, any change to the panel's item view (items added or removed, or a
                // reset when the async source arrives) reruns the full layout pass in
                // UpdateItemUI.
                CollectionViewSource.GetDefaultView(this.itempanel.Items).CollectionChanged += delegate
                {
                    UpdateItemUI();
                };
            });
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(backGrid, "Unloaded", delegate
            {
                // Setting ItemSources to null runs its callback, which already clears the panel's
                // binding; the next two lines clear it again. The templates are then dropped from
                // the panel directly, leaving the ItemsTemplate and ItemsControlTemplate property
                // values unchanged.
                ItemSources = null;
                BindingOperations.ClearBinding(this.itempanel, ItemsControl.ItemsSourceProperty);
                this.itempanel.ClearValue(ItemsControl.ItemsSourceProperty);
                this.itempanel.Template = null;
                this.itempanel.ItemTemplate = null;
            });
        }
        /// <summary>
        /// The running page-scroll storyboard, or null when none is in flight; the animation's
        /// Completed handler sets it back to null.
        /// </summary>
        private Storyboard? m_ScrollViewerAnimation;
        /// <summary>
        /// Index of the item shown in the first column; UpdateFirstIndex keeps it between 0 and the
        /// item count minus ColumnShowCount.
        /// </summary>
        private int m_ViewFirstIndex;
        public int ColumnShowCount
        {
            get { return (int)base.GetValue(ColumnShowCountProperty); }
            set { SetValue(ColumnShowCountProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ColumnShowCount.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ColumnShowCountProperty =
            DependencyProperty.Register("ColumnShowCount", typeof(int), typeof(AutoPaging), new PropertyMetadata(0, delegate (DependencyObject o, DependencyPropertyChangedEventArgs s)
            {
                // The first index is clamped to the new column count before the scroll offset is
                // derived from it. The offset is then set directly without animation, and the page
                // flags and viewport marks follow.
                if (s.NewValue != s.OldValue)
                {
                    ((AutoPaging)o).UpdateFirstIndex(PageControlEnum.Updater);
                    AutoPaging autoPaging = (AutoPaging)o;
                    autoPaging.UpdateHorizontalScroll();
                    autoPaging.UpdatePageStatus();
                    autoPaging.UpdateChildrenInViewPort();
                }
            }));

        public HorizontalAlignment ContentHorizontalAlignment
        {
            get { return (HorizontalAlignment)base.GetValue(ContentHorizontalAlignmentProperty); }
            set { SetValue(ContentHorizontalAlignmentProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ContentHorizontalAlignment.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ContentHorizontalAlignmentProperty =
            DependencyProperty.Register("ContentHorizontalAlignment", typeof(HorizontalAlignment), typeof(AutoPaging), new PropertyMetadata(HorizontalAlignment.Center));

        public double ItemHeight
        {
            get { return (double)base.GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ItemHeight.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight", typeof(double), typeof(AutoPaging), new PropertyMetadata(0.0));

        public double ItemWidth
        {
            get { return (double)base.GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ItemWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof(double), typeof(AutoPaging), new PropertyMetadata(0.0));

        public IEnumerable ViewSources
        {
            get { return (IEnumerable)base.GetValue(ViewSourcesProperty); }
            set { SetValue(ViewSourcesProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ViewSources.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ViewSourcesProperty =
            DependencyProperty.Register("ViewSources", typeof(IEnumerable), typeof(AutoPaging), new PropertyMetadata(null));


        /// <summary>
        /// Every width calculation adds Left and Right of this margin to ItemWidth, so with the
        /// default right margin of 20 a 200-wide item takes 220.
        /// </summary>
        public Thickness ItemMargin
        {
            get { return (Thickness)base.GetValue(ItemMarginProperty); }
            set { SetValue(ItemMarginProperty, value); }
        }
        // Using a DependencyProperty as the backing store for ItemMargin.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemMarginProperty =
            DependencyProperty.Register("ItemMargin", typeof(Thickness), typeof(AutoPaging), new PropertyMetadata(new Thickness(0.0, 0.0, 20.0, 0.0)));

        public bool CanPageDown
        {
            get { return (bool)base.GetValue(CanPageDownProperty); }
            set { SetValue(CanPageDownProperty, value); }
        }
        // Using a DependencyProperty as the backing store for CanPageDown.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanPageDownProperty =
            DependencyProperty.Register("CanPageDown", typeof(bool), typeof(AutoPaging), new PropertyMetadata(false));

        public bool CanPageUp
        {
            get { return (bool)base.GetValue(CanPageUpProperty); }
            set { SetValue(CanPageUpProperty, value); }
        }
        // Using a DependencyProperty as the backing store for CanPageUp.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanPageUpProperty =
            DependencyProperty.Register("CanPageUp", typeof(bool), typeof(AutoPaging), new PropertyMetadata(false));

        /// <summary>
        /// Turned off while a page animation's clock is active and on again once no child clock is
        /// active; see StartAnimation.
        /// </summary>
        public bool PageUPDownEnabled
        {
            get { return (bool)base.GetValue(PageUPDownEnabledProperty); }
            set { SetValue(PageUPDownEnabledProperty, value); }
        }
        // Using a DependencyProperty as the backing store for PageUPDownEnabled.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PageUPDownEnabledProperty =
            DependencyProperty.Register("PageUPDownEnabled", typeof(bool), typeof(AutoPaging), new PropertyMetadata(true));

        public DataTemplate ItemsTemplate
        {
            get { return (DataTemplate)base.GetValue(ItemsTemplateProperty); }
            set { SetValue(ItemsTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemsTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsTemplateProperty =
            DependencyProperty.Register("ItemsTemplate", typeof(DataTemplate), typeof(AutoPaging), new PropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                AutoPaging autoPaging = (AutoPaging)s;
                // Forwarded straight to the inner panel. Unloaded nulls the panel's template
                // without resetting this property.
                autoPaging.itempanel.ItemTemplate = (DataTemplate)e.NewValue;
            }));

        public ControlTemplate ItemsControlTemplate
        {
            get { return (ControlTemplate)base.GetValue(ItemsControlTemplateProperty); }
            set { SetValue(ItemsControlTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemsControlTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsControlTemplateProperty =
            DependencyProperty.Register("ItemsControlTemplate", typeof(ControlTemplate), typeof(AutoPaging), new PropertyMetadata(null, delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                AutoPaging autoPaging = (AutoPaging)s;
                autoPaging.itempanel.Template = (ControlTemplate)e.NewValue;
            }));


        public event RoutedEventHandler ItemSourceChanged
        {
            add { AddHandler(ItemSourceChangedEvent, value); }
            remove { RemoveHandler(ItemSourceChangedEvent, value); }
        }
        /// <summary>
        /// Raised after a non-empty source is set when the parent object is not exactly a
        /// GameTypeViewModel. Because the routing tunnels, handlers on ancestors run before the
        /// control's own.
        /// </summary>
        public static readonly RoutedEvent ItemSourceChangedEvent =
EventManager.RegisterRoutedEvent(
name: "ItemSourceChanged",
routingStrategy: RoutingStrategy.Tunnel,
handlerType: typeof(RoutedEventHandler),
ownerType: typeof(AutoPaging));
        public IEnumerable ItemSources
        {
            get
            {
                return (IEnumerable)base.GetValue(ItemSourcesProperty);
            }
            set
            {
                SetValue(ItemSourcesProperty, value);
            }
        }

        public static readonly DependencyProperty ItemSourcesProperty =
            DependencyProperty.Register("ItemSources", typeof(IEnumerable), typeof(AutoPaging), new PropertyMetadata(default(IEnumerable), delegate (DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                AutoPaging autoPaging = (AutoPaging)s;
                IEnumerable enumerable = (IEnumerable)e.NewValue;


                // A null source clears both the binding and any local value. Otherwise the panel
                // is bound asynchronously, so its Items can fill after this callback returns, and
                // the CollectionChanged handler then reruns the layout.
                if (enumerable == null)
                {
                    BindingOperations.ClearBinding(autoPaging.itempanel, ItemsControl.ItemsSourceProperty);
                    autoPaging.itempanel.ClearValue(ItemsControl.ItemsSourceProperty);
                }
                else
                {
                    autoPaging.itempanel.SetBinding(ItemsControl.ItemsSourceProperty, new Binding
                    {
                        Source = enumerable,
                        IsAsync = true
                    });
                }
                // Only a non-empty source with ItemParentObject set is announced, and counting
                // enumerates the whole source. The type test is exact, so a subclass of
                // GameTypeViewModel gets the routed event instead of the command. The command
                // receives this control as its parameter.
                if (enumerable != null && enumerable.Cast<object>()?.Count() > 0)
                {
                    if (autoPaging.ItemParentObject != null)
                    {
                        if (autoPaging.ItemParentObject.GetType() == typeof(GameTypeViewModel))
                        {
                            ((GameTypeViewModel)autoPaging.ItemParentObject).GamePanelSourceChangedCommand.Execute(autoPaging);
                        }
                        else
                        {
                            autoPaging.RaiseEvent(new RoutedEventArgs(AutoPaging.ItemSourceChangedEvent));
                        }
                    }
                }
            }));

        public Visibility AddCardVisibility
        {
            get { return (Visibility)base.GetValue(AddCardVisibilityProperty); }
            set { SetValue(AddCardVisibilityProperty, value); }
        }
        // Using a DependencyProperty as the backing store for AddCardVisibility.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AddCardVisibilityProperty =
            DependencyProperty.Register("AddCardVisibility", typeof(Visibility), typeof(AutoPaging), new PropertyMetadata(Visibility.Collapsed));


        /// <summary>
        /// Set to false when a scroll animation begins and to true when it completes; only the
        /// change to true reruns the viewport marks.
        /// </summary>
        public bool AnimationCompleted
        {
            get
            {
                return animationCompleted;
            }
            private set
            {
                if (animationCompleted != value)
                {
                    animationCompleted = value;
                    if (animationCompleted)
                        UpdateChildrenInViewPort();
                }
            }
        }
        public Visibility PageButtonVisibility
        {
            get { return (Visibility)base.GetValue(PageButtonVisibilityProperty); }
            set { SetValue(PageButtonVisibilityProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PageButton.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PageButtonVisibilityProperty =
            DependencyProperty.Register("PageButtonVisibility", typeof(Visibility), typeof(AutoPaging), new PropertyMetadata(Visibility.Collapsed));



        public IRelayCommand PageUpCommand
        {
            get;
            set;
        }

        public ICommand PageDownCommand
        {
            get;
            set;
        }

        public RelayCommand<OPGameBaseInfo> JumpGameInfoDetailCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Passed on in JumpGameInfoDetail, and tested in the ItemSources callback to choose
        /// between the parent's command and the ItemSourceChanged event.
        /// </summary>
        public object ItemParentObject
        {
            get { return GetValue(ItemParentObjectProperty); }
            set { SetValue(ItemParentObjectProperty, value); }
        }


        // Using a DependencyProperty as the backing store for ItemParentObject.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemParentObjectProperty =
            DependencyProperty.Register("ItemParentObject", typeof(object), typeof(AutoPaging), new PropertyMetadata(null, delegate (DependencyObject o, DependencyPropertyChangedEventArgs s)
            {
            }));

        public event RoutedEventHandler PageDownClick
        {
            add { AddHandler(PageDownEvent, value); }
            remove { RemoveHandler(PageDownEvent, value); }
        }
        public static readonly RoutedEvent PageDownEvent =
EventManager.RegisterRoutedEvent(
name: "PageDownClick",
routingStrategy: RoutingStrategy.Tunnel,
handlerType: typeof(RoutedEventHandler),
ownerType: typeof(AutoPaging));

        public event RoutedEventHandler PageUpClick
        {
            add { AddHandler(PageUpEvent, value); }
            remove { RemoveHandler(PageUpEvent, value); }
        }
        public static readonly RoutedEvent PageUpEvent =
EventManager.RegisterRoutedEvent(
name: "PageUpClick",
routingStrategy: RoutingStrategy.Tunnel,
handlerType: typeof(RoutedEventHandler),
ownerType: typeof(AutoPaging));

        private bool animationCompleted = false;


        /// <summary>
        /// Both flags go false for a null source, an empty source or a zero column count. Example:
        /// 10 items, 4 columns, first index 4 gives CanPageDown true (4+4&lt;10) and CanPageUp true.
        /// </summary>
        private void UpdatePageStatus()
        {
            if (ItemSources == null)
            {
                CanPageUp = CanPageDown = false;
                return;
            }
            // Counts ItemSources itself rather than the panel's Items, enumerating it on every
            // call.
            int itemCount = ItemSources.Cast<object>().Count();
            CanPageDown = itemCount > 0 && ColumnShowCount > 0 && m_ViewFirstIndex + ColumnShowCount < itemCount;
            CanPageUp = itemCount > 0 && ColumnShowCount > 0 && m_ViewFirstIndex > 0;
        }

        private void UpdateHorizontalScroll()
        {
            sv_itempanel.HorizontalScrollRatio = GetScrollableOffset();
        }

        public void PageDown()
        {
            if (!CanPageDown)
            {
                return;
            }
            // The order is: move the index, animate toward the offset derived from it, refresh the
            // flags, then announce. The event is raised even when StartAnimation returned early
            // because a scroll is still running or the offset is unchanged.
            UpdateFirstIndex(PageControlEnum.Next);
            this.StartAnimation();
            UpdatePageStatus();
            RaiseEvent(new RoutedEventArgs(PageDownEvent));
        }
        /// <summary>
        /// Callers may pass another PageControlEnum, for example Reset to jump to the first page;
        /// the call is still ignored while CanPageUp is false.
        /// </summary>
        public void PageUp(PageControlEnum pageControlEnum = PageControlEnum.GoBack)
        {
            if (!CanPageUp)
            {
                return;
            }
            UpdateFirstIndex(pageControlEnum);
            this.StartAnimation();
            UpdatePageStatus();
            RaiseEvent(new RoutedEventArgs(PageUpEvent));
        }

        private void StartAnimation()
        {
            // While the previous storyboard's clock is active, no new animation starts. A repeated
            // click during a scroll then moves m_ViewFirstIndex without animating to it.
            if (m_ScrollViewerAnimation != null)
            {
                ClockState currentState = m_ScrollViewerAnimation.GetCurrentState();
                if (currentState == ClockState.Active)
                {
                    return;
                }
            }
            m_ScrollViewerAnimation = new Storyboard();
            m_ScrollViewerAnimation.FillBehavior = FillBehavior.HoldEnd;
            m_ScrollViewerAnimation.AutoReverse = false;
            m_ScrollViewerAnimation.Completed += delegate
            {
            };
            m_ScrollViewerAnimation.CurrentStateInvalidated += delegate (object s, EventArgs e)
            {
                // The sender is the storyboard's root clock. The page buttons are enabled only
                // when none of its child clocks is active, so they stay off for the length of the
                // scroll.
                IEnumerable<Clock> enumerable = ((ClockGroup)s).Children.Where((Clock ac) => ac.CurrentState == ClockState.Active);
                PageUPDownEnabled = (enumerable.Count() == 0);
            };
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            // On completion the animated value is read, the storyboard and the property animation
            // are removed, and the value is written back as a local value. Without the write-back,
            // removing the animation would return HorizontalScrollRatio to its earlier value and
            // the strip would jump back.
            doubleAnimationUsingKeyFrames.Completed += delegate
            {
                double horizontalScrollRatio = this.sv_itempanel.HorizontalScrollRatio;
                m_ScrollViewerAnimation.Remove(this);
                m_ScrollViewerAnimation = null;
                this.sv_itempanel.BeginAnimation(ScrollViewerEx.HorizontalScrollRatioProperty, null);
                this.sv_itempanel.HorizontalScrollRatio = horizontalScrollRatio;
                this.UpdatePageStatus();
                this.AnimationCompleted = true;
            };
            // A single uniform key frame sits at the end of the duration, so the spline shapes the
            // whole move from the current value to the target.
            SplineDoubleKeyFrame splineDoubleKeyFrame = new SplineDoubleKeyFrame
            {
                KeyTime = KeyTime.Uniform,
                KeySpline = new KeySpline(0.3, 0.15, 0.7, 0.3)
            };
            doubleAnimationUsingKeyFrames.KeyFrames.Add(splineDoubleKeyFrame);
            m_ScrollViewerAnimation.Children.Add(doubleAnimationUsingKeyFrames);
            double scrollableOffset = GetScrollableOffset();
            // When the target equals the current value nothing begins and AnimationCompleted is
            // not touched. The storyboard just built stays in m_ScrollViewerAnimation without
            // being started.
            if (scrollableOffset == this.sv_itempanel.HorizontalScrollRatio)
            {
                return;
            }
            // Duration grows with distance at 3 px per millisecond, measured from the scroll
            // viewer's HorizontalOffset: a 660 px move takes 220 ms.
            doubleAnimationUsingKeyFrames.Duration = new Duration(GetMoveTimeSpan(this.sv_itempanel.HorizontalOffset - scrollableOffset));
            doubleAnimationUsingKeyFrames.KeyFrames[0].Value = scrollableOffset;
            // The target is found by name, so Begin(this) resolves sv_itempanel in this control's
            // name scope.
            Storyboard.SetTargetName(doubleAnimationUsingKeyFrames, sv_itempanel.Name);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath(ScrollViewerEx.HorizontalScrollRatioProperty));
            AnimationCompleted = false;
            m_ScrollViewerAnimation.Begin(this);
        }

        private double GetScrollableWidth()
        {
            // Panel width left over after the visible columns, never negative. Example: with
            // ActualWidth 2000, four columns of 200 with margin 0,0,20,0 take 880, leaving 1120.
            double scrollableWidth = this.itempanel.ActualWidth - ColumnShowCount * (ItemWidth + ItemMargin.Left + ItemMargin.Right);
            if (!(scrollableWidth <= 0.0))
            {
                return scrollableWidth;
            }
            return 0.0;
        }
        /// <summary>
        /// Maps m_ViewFirstIndex linearly onto 0 to GetScrollableWidth(). With 10 items and 4
        /// columns, indexes 0 to 6 cover that range, so index 3 gives half the width. The result is
        /// zero when every item fits and the full width when the index is at or past the last page.
        /// </summary>
        private double GetScrollableOffset()
        {
            double result;
            if (ColumnShowCount >= this.itempanel.Items.Count)
            {
                result = 0.0;
            }
            else if (m_ViewFirstIndex >= this.itempanel.Items.Count - ColumnShowCount)
            {
                result = GetScrollableWidth();
            }
            else
            {
                result = (double)m_ViewFirstIndex / (this.itempanel.Items.Count - ColumnShowCount) * GetScrollableWidth();
            }
            return result;
        }


        private void UpdateColumnShowCount(double NewWidth, bool WidthChanged)
        {
            // Applies only on width changes. The column count allows an extra 20 px per item
            // beyond ItemWidth and its margins, while backGrid is sized without it. Example: width
            // 1000, ItemWidth 200 and margin 0,0,20,0 give 1000/240, so 4 columns and a backGrid
            // 880 wide.
            if (!WidthChanged)
            {
                return;
            }
            // AddCard's width is reserved when AddCardVisibility equals the control's own
            // Visibility.
            if (this.AddCardVisibility == this.Visibility)
            {
                NewWidth -= this.AddCard.Width;
            }
            int columnCount = (int)(NewWidth / (this.ItemWidth + this.ItemMargin.Left + this.ItemMargin.Right + 20.0));



            // There are never more columns than items. An unchanged or negative count leaves
            // everything as it is, so the ColumnShowCount callback runs only on a real change.
            if (columnCount >= this.itempanel.Items.Count)
            {
                columnCount = this.itempanel.Items.Count;
            }
            if (columnCount == this.ColumnShowCount || columnCount < 0)
            {
                return;
            }
            double stripWidth = (this.ItemWidth + this.ItemMargin.Left + this.ItemMargin.Right) * columnCount;
            // backGrid is sized before ColumnShowCount is set, so the viewport test started by
            // that property's callback reads the new width.
            if (stripWidth >= 0.0)
            {
                this.backGrid.Width = stripWidth;
            }


            this.ColumnShowCount = columnCount;
        }

        /// <summary>
        /// Computes the same column count as UpdateColumnShowCount without applying it. It returns
        /// 0 both for a negative count and for a count equal to the current ColumnShowCount, so 0
        /// does not mean that no column fits.
        /// </summary>
        public int GetShowCount(double NewWidth)
        {
            if (this.AddCardVisibility == this.Visibility)
            {
                NewWidth -= this.AddCard.Width;
            }
            int columnCount = (int)(NewWidth / (this.ItemWidth + this.ItemMargin.Left + this.ItemMargin.Right + 20.0));



            if (columnCount >= this.itempanel.Items.Count)
            {
                columnCount = this.itempanel.Items.Count;
            }
            if (columnCount == this.ColumnShowCount || columnCount < 0)
            {
                return 0;
            }
            return columnCount;

        }
        private TimeSpan GetMoveTimeSpan(double value)
        {
            double valueSpeedStage = 3.0;

            return TimeSpan.FromMilliseconds(Math.Abs(value) / valueSpeedStage);
        }

        private void UpdateFirstIndex(PageControlEnum state)
        {
            // With all items fitting, the index is 0. GoBack steps back one page, stopping at 0.
            // Next steps forward one page but stops at the count minus the columns so the last
            // page is full: 10 items and 4 columns go 0, 4, 6. Reset goes to 0.
            if (this.itempanel.Items.Count <= this.ColumnShowCount)
            {
                this.m_ViewFirstIndex = 0;
                return;
            }
            switch (state)
            {
                case PageControlEnum.GoBack:
                    if (this.itempanel.Items.Count != 0 && this.m_ViewFirstIndex - this.ColumnShowCount > 0)
                    {
                        this.m_ViewFirstIndex -= this.ColumnShowCount;
                        return;
                    }
                    this.m_ViewFirstIndex = 0;
                    return;
                case PageControlEnum.Next:
                    if (this.itempanel.Items.Count != 0)
                    {
                        this.m_ViewFirstIndex = ((this.m_ViewFirstIndex + this.ColumnShowCount >= this.itempanel.Items.Count - this.ColumnShowCount) ? (this.itempanel.Items.Count - this.ColumnShowCount) : (this.m_ViewFirstIndex + this.ColumnShowCount));
                        return;
                    }
                    this.m_ViewFirstIndex = 0;
                    return;
                case PageControlEnum.Reset:
                    this.m_ViewFirstIndex = 0;
                    return;
            }
            // States with no case above reach this clamp, which keeps the index but pulls it back
            // so a full page still fits. Example: 10 items, first index 6, columns growing from 4
            // to 5 gives 5.
            if (this.itempanel.Items.Count <= this.ColumnShowCount)
            {
                this.m_ViewFirstIndex = 0;
                return;
            }
            if (this.m_ViewFirstIndex + this.ColumnShowCount > this.itempanel.Items.Count)
            {
                this.m_ViewFirstIndex = Math.Abs(this.itempanel.Items.Count - this.ColumnShowCount);
            }
        }
        /// <summary>
        /// Column is the card's 1-based position in the panel's items, so an item not found there
        /// gives 0; Row is fixed at 1.
        /// </summary>
        public void JumpGameInfoDetail(OPGameBaseInfo gameInfo)
        {
            ViewModelLocator.LocalGameVM.HomePageGameCardJumpGameInfoCommand.Execute(new HomeGameInfoClickData()
            {
                OPGameBaseInfo = gameInfo,
                ParentObject = this.ItemParentObject,
                Row = 1,
                Column = this.itempanel.Items.IndexOf(gameInfo) + 1,

            });
        }
        /// <summary>
        /// Dependency properties can only be set on their dispatcher thread and finalizers run on
        /// another thread, so the source reset is queued onto the UI thread.
        /// </summary>
        ~AutoPaging()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(delegate
            {
                this.ItemSources = null;
            }, true);
        }

        /// <summary>
        /// Only width drives the column count; a height-only change passes WidthChanged as false
        /// and is ignored.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateColumnShowCount(sizeInfo.NewSize.Width, sizeInfo.WidthChanged);
        }

        /// <summary>
        /// Runs on every item view change. Columns are recounted for the current width first, since
        /// the new item count caps them. The view then returns to the first page before the offset,
        /// viewport marks and page flags are refreshed.
        /// </summary>
        private void UpdateItemUI()
        {
            this.UpdateColumnShowCount(base.ActualWidth, true);
            this.UpdateFirstIndex(PageControlEnum.Reset);
            this.UpdateHorizontalScroll();
            this.UpdateChildrenInViewPort();
            this.UpdatePageStatus();
        }
        /// <summary>
        /// Being async void, this returns at once. The marking runs 100 ms later, queued on the
        /// dispatcher, and sets IsInViewport on each BaseGameCard found under this control by
        /// testing it against backGrid.
        /// </summary>
        private async void UpdateChildrenInViewPort()
        {
            await Task.Delay(100);
            await base.Dispatcher.BeginInvoke(new Action(delegate
            {
                foreach (BaseGameCard baseGameCard in WPFUIHelper.GetChildObjects<BaseGameCard>(this))
                {
                    baseGameCard.IsInViewport = this.IsElementInViewport(baseGameCard, this.backGrid);
                }
            }));
        }
        /// <summary>
        /// An element counts as visible when its centre lies inside the panel's box from (0,0),
        /// edges included. The box uses the explicit Width/Height when set and the actual size
        /// otherwise. Example: in a backGrid 880 wide, a 200-wide card at x 700 has its centre at
        /// 800 and is inside; at x 800 its centre is 900 and it is outside.
        /// </summary>
        private bool IsElementInViewport(FrameworkElement element, Panel elementPanel)
        {
            if (element == null || elementPanel == null)
            {
                return false;
            }
            double width = double.IsNaN(elementPanel.Width) ? elementPanel.ActualWidth : elementPanel.Width;
            double height = double.IsNaN(elementPanel.Height) ? elementPanel.ActualHeight : elementPanel.Height;
            Rect rect = new Rect(new Point(0.0, 0.0), new Point(width, height));
            // The element's bounds are mapped into the panel's coordinates, which requires the
            // element to be a descendant of the panel.
            Rect rect2 = element.TransformToAncestor(elementPanel).TransformBounds(new Rect(new Point(0.0, 0.0), element.RenderSize));
            Point located = new Point(rect2.Left + rect2.Width / 2.0, rect2.Top + rect2.Height / 2.0);
            return rect.Contains(located);
        }
    }
}

/*
 * Hosts the editor window where virtual on-screen buttons are laid out over the VM's canvas, and
 * stores those layouts as named configurations. On load it reads the layouts for the current
 * package, shows the selected one (or the defaults) on the shared canvas, and registers the
 * palette entries as drag sources with a DragControlsAnimate helper. Edits happen on the canvas
 * itself, so saving, quitting and switching layouts all read the buttons back from the canvas and
 * pass them to VirtualBtnManagementHelper. Single-instance button kinds disable their palette
 * entry while placed, and the helper's conflict event removes buttons whose keys collide.
 */
using AivmLib.Control;
using AivmLib.Control.Button;
using AivmLib.Control.Customize;
using AivmLib.Model;
using AivmLib.Tools;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DpiAwareWindow = opaccelerlib.DpiAwareWindow;
using EnumHelper = opaccelerlib.Extension.EnumExtension;

namespace AivmLib
{
    /// <summary>
    /// VirtualControlTools.xaml 的交互逻辑
    /// </summary>
    public partial class VirtualControlTools : DpiAwareWindow
    {
        /// <summary>
        /// Palette enable flags, all defaulting to true; SetSingletonBtnStatus clears one when its
        /// button is placed and sets it again when that button leaves the canvas.
        /// </summary>
        public static readonly DependencyProperty CanMouseTriggerProperty =
          DependencyProperty.Register(
              "CanMouseTrigger",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));

        public static readonly DependencyProperty CanDirectionProperty =
          DependencyProperty.Register(
              "CanDirection",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));
        /// <summary>
        /// The XAML binding and the CanObserver wrapper both resolve through this registered name,
        /// so renaming the string would break the Observer button's enabled state.
        /// </summary>
        public static readonly DependencyProperty CanObserverProperty =
          DependencyProperty.Register(
              "CanObserver",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));

        /// <summary>
        /// Like CanDirection, this flag tracks whether a sight-bead button may still be dragged
        /// from the palette.
        /// </summary>
        public static readonly DependencyProperty CanSightBeadProperty =
          DependencyProperty.Register(
              "CanSightBead",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));

        /// <summary>
        /// Set in the Loaded handler to whether any default layout exists, so Reset only has
        /// defaults to restore when this is true.
        /// </summary>
        public static readonly DependencyProperty CanResetProperty =
          DependencyProperty.Register(
              "CanReset",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));

        /// <summary>
        /// Besides the palette, this flag filters ContinuityClick entries out of
        /// SetVirtualMapToControl, so it must be set before a layout is drawn.
        /// </summary>
        public static readonly DependencyProperty CanContinuityClickProperty =
          DependencyProperty.Register(
              "CanContinuityClick",
              typeof(bool),
              typeof(VirtualControlTools),
              new PropertyMetadata(true));

        public VirtualControlTools()
        {
            InitializeComponent();
            // Both subscriptions are to objects that outlive the window and are removed again in
            // OnClosed.
            VirtualBtnManagementHelper.Instance.OnKeyboardConflictEvent += Instance_OnKeyboardConflictEvent;
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
            // Data loading waits for Loaded because it needs the named XAML controls and the host
            // canvas.
            this.Loaded += VirtualControlTools_Loaded;
            AddClickCommand = new RelayCommand(AddClick);
            ChangeNameClickCommand = new RelayCommand<object>(ChangeNameClick);
            // The command has no routed args, so DeleteClick receives null for them and relies
            // only on the sender's Tag.
            DeleteClickCommand = new RelayCommand<object>(sender => DeleteClick(sender, null));
            // The buttons bind the commands through the window; set after they exist, so the bindings find them.
            DataContext = this;
        }

        /// <summary>
        /// Created in the Loaded handler; null until then, and every canvas add, remove and
        /// change-tracking call goes through it.
        /// </summary>
        public DragControlsAnimate dragControlsAnimate { get; private set; }
        /// <summary>
        /// Layout being edited; null when the package has none, in which case save and quit create
        /// one on demand.
        /// </summary>
        public VirtualBtnDataInfo m_CurrentConfigInfo;
        /// <summary>
        /// Default layout for the package and screen size, used when nothing is selected and by
        /// Reset.
        /// </summary>
        private List<KeyboardMap> m_DefaultConfigInfo;
        /// <summary>
        /// Per-type descriptions attached to buttons; a type with no entry gets a fresh
        /// KeyBoardMouseDescriptionData of that type.
        /// </summary>
        private Dictionary<VirtualBtnType, KeyBoardMouseDescriptionData> m_CurrentDescInfo;
        /// <summary>
        /// Assigned as the combo box's ItemsSource, so adding or removing here updates the list
        /// shown.
        /// </summary>
        private ObservableCollection<VirtualBtnDataInfo> m_VirtualDataInfoItems;
        public ICommand AddClickCommand { get; set; }
        public ICommand ChangeNameClickCommand { get; set; }
        public ICommand DeleteClickCommand { get; set; }
        public bool CanMouseTrigger
        {
            get { return (bool)GetValue(CanMouseTriggerProperty); }
            set { SetValue(CanMouseTriggerProperty, value); }
        }
        public bool CanDirection
        {
            get { return (bool)GetValue(CanDirectionProperty); }
            set { SetValue(CanDirectionProperty, value); }
        }
        public bool CanObserver
        {
            get { return (bool)GetValue(CanObserverProperty); }
            set { SetValue(CanObserverProperty, value); }
        }
        public bool CanSightBead
        {
            get { return (bool)GetValue(CanSightBeadProperty); }
            set { SetValue(CanSightBeadProperty, value); }
        }
        public bool CanReset
        {
            get { return (bool)GetValue(CanResetProperty); }
            set { SetValue(CanResetProperty, value); }
        }
        public bool CanContinuityClick
        {
            get { return (bool)GetValue(CanContinuityClickProperty); }
            set { SetValue(CanContinuityClickProperty, value); }
        }
        /// <summary>
        /// Offers to save pending canvas edits to the current layout, then creates an empty layout
        /// and switches to it, which clears the canvas.
        /// </summary>
        private void AddClick()
        {
            if (dragControlsAnimate.GetControlIsChanged() && m_CurrentConfigInfo != null && MessageBox.Show("当前配置已修改，是否需要保存？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                SaveData(GetVirtualMapFromControl());

            m_CurrentConfigInfo = CreateData();
            SelectItem(m_CurrentConfigInfo);
        }
        private VirtualBtnDataInfo CreateData()
        {
            // Unselects the package's layouts first so the new one can become the only selected
            // one.
            VirtualBtnManagementHelper.Instance.CurrentUnSelectAll(AivmHelper.Instance.LastPackName);
            VirtualBtnDataInfo vInfo = VirtualBtnManagementHelper.Instance.CreateData(AivmHelper.Instance.LastPackName, AivmHelper.Instance.Width, AivmHelper.Instance.Height);
            // Starts with an empty key list rather than null, so a new layout holds no buttons.
            vInfo.KeyboardData = new List<KeyboardMap>();
            VirtualBtnManagementHelper.Instance.AddData(vInfo);
            // Adding here also shows the new layout in the combo box through the bound collection.
            m_VirtualDataInfoItems.Add(vInfo);
            return vInfo;
        }
        /// <summary>
        /// Copies buttons into the current layout only; writing to disk is left to the caller. With
        /// keys null the canvas is read now, and the change flag is cleared either way so later
        /// prompts see no pending edits.
        /// </summary>
        private void SaveData(List<KeyboardMap> keys = null)
        {
            if (m_CurrentConfigInfo == null) return;
            m_CurrentConfigInfo.KeyboardData = keys == null ? GetVirtualMapFromControl() : keys;
            dragControlsAnimate?.ResetIsChangedState();
        }
        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            // The layout is carried in the button's Tag; anything else is ignored.
            if (((ImageButton)sender).Tag is not VirtualBtnDataInfo item) return;
            if (MessageBox.Show("确定要删除配置 " + item.Name + " 吗?", "提示", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
            m_VirtualDataInfoItems.Remove(item);
            VirtualBtnManagementHelper.Instance.RemoveVMKeyConfigs(item);
            // Persisted immediately with false, as the rename does, while save and quit pass true.
            VirtualBtnManagementHelper.Instance.Save(false);
            // Deleting the layout in use moves to the first remaining one, or to none, which
            // leaves an empty canvas.
            if (m_CurrentConfigInfo == item)
            {
                m_CurrentConfigInfo = m_VirtualDataInfoItems.Count > 0 ? m_VirtualDataInfoItems.First() : null;
                SelectItem(m_CurrentConfigInfo);
            }
        }
        private void ChangeNameClick(object sender)
        {
            // sender is the name typed beside the list; it becomes the current layout's name.
            if (m_CurrentConfigInfo == null) return;
            m_CurrentConfigInfo.Name = (string)sender;
            // The rename is persisted at once, apart from the canvas buttons, which still wait for
            // save or quit.
            VirtualBtnManagementHelper.Instance.Save(false);
        }

        private void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles a key conflict reported by the helper: key is the conflicting key set, type the
        /// kind being assigned and conflict_type the kind already holding it. Single-instance kinds
        /// are cleared entirely unless both sides are the same kind; key-bound kinds lose only
        /// buttons with matching keys.
        /// </summary>
        private void Instance_OnKeyboardConflictEvent(int[] key, VirtualBtnType type, VirtualBtnType conflict_type)
        {
            // An empty or null key set cannot conflict with anything, so no button is touched.
            if (key == null || key.Length == 0) return;
            switch (conflict_type)
            {
                case VirtualBtnType.Direction:
                    if (type == VirtualBtnType.Direction)
                        return;
                    // ToList copies the matches first because RemoveChildren changes the canvas's
                    // Children while the loop runs.
                    var direction = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualDirectionBtn>().ToList();
                    foreach (VirtualDirectionBtn item in direction)
                    {
                        dragControlsAnimate.RemoveChildren(item);
                        // Removing the only button of this kind lets the palette offer it again.
                        SetSingletonBtnStatus(item, true);
                    }
                    break;
                case VirtualBtnType.Perspective:
                    if (type == VirtualBtnType.Perspective)
                        return;
                    var perspective = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualPerspectiveBtn>().ToList();
                    foreach (VirtualPerspectiveBtn item in perspective)
                    {
                        dragControlsAnimate.RemoveChildren(item);
                        SetSingletonBtnStatus(item, true);
                    }
                    break;
                case VirtualBtnType.Customize:
                    var customize = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualCustomizeBtn>().ToList();
                    foreach (VirtualCustomizeBtn item in customize)
                    {
                        // Keys match when lengths are equal and the button's keys all occur in
                        // key, order ignored: {1,2} against {2,1} gives an empty Except, so the
                        // button goes; {1,3} against {1,2} leaves {3} and stays.
                        if (key.Length != item.Key.Length) continue;
                        if (item.Key.Except(key).Count() == 0)
                        {
                            dragControlsAnimate.RemoveChildren(item);
                        }
                    }
                    break;
                case VirtualBtnType.ContinuityClick:
                    var continuityClick = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualContinuityClickBtn>().ToList();
                    foreach (VirtualContinuityClickBtn item in continuityClick)
                    {
                        if (key.Length != item.Key.Length) continue;
                        if (item.Key.Except(key).Count() == 0)
                        {
                            dragControlsAnimate.RemoveChildren(item);
                        }
                    }
                    break;
                case VirtualBtnType.SightBead:
                    if (type == VirtualBtnType.SightBead)
                        return;
                    var sightbead = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualSightBeadBtn>().ToList();
                    foreach (VirtualSightBeadBtn item in sightbead)
                    {
                        dragControlsAnimate.RemoveChildren(item);
                        SetSingletonBtnStatus(item, true);
                    }
                    break;
                case VirtualBtnType.Observer:
                    if (type == VirtualBtnType.Observer)
                        return;
                    var observer = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualObserverBtn>().ToList();
                    foreach (VirtualObserverBtn item in observer)
                    {
                        dragControlsAnimate.RemoveChildren(item);
                        SetSingletonBtnStatus(item, true);
                    }
                    break;
                case VirtualBtnType.Skill:
                    var skill = AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.OfType<VirtualSkillBtn>().ToList();
                    foreach (VirtualSkillBtn item in skill)
                    {
                        // A skill button binds one key, so only a single-key conflict can match
                        // it, by direct comparison with key[0].
                        if (key.Length != 1) continue;
                        if (item.Key == key[0])
                        {
                            dragControlsAnimate.RemoveChildren(item);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaching from the singleton helper stops it holding this window and calling into it
            // after close.
            VirtualBtnManagementHelper.Instance.OnKeyboardConflictEvent -= Instance_OnKeyboardConflictEvent;
            SystemParameters.StaticPropertyChanged -= SystemParameters_StaticPropertyChanged;
            // Empties the canvas and clears the helper's setting keys when the window closes,
            // whatever the user chose.
            InitControl();
            base.OnClosed(e);

        }

        private void VirtualControlTools_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes sure the vmkeyconfig folder exists under the working directory before layouts
            // are read.
            string currentDirectoryPath = Directory.GetCurrentDirectory() + "\\vmkeyconfig\\";

            if (!Directory.Exists(currentDirectoryPath))
            {
                Directory.CreateDirectory(currentDirectoryPath);
            }
            m_VirtualDataInfoItems = new ObservableCollection<VirtualBtnDataInfo>(VirtualBtnManagementHelper.Instance.GetCurrentUserIdDataItems(AivmHelper.Instance.CurrentPackName, AivmHelper.Instance.Width, AivmHelper.Instance.Height));//虚拟按键绑定数据
            // The layout marked selected becomes current; with none marked, current stays null and
            // the defaults are shown.
            m_CurrentConfigInfo = m_VirtualDataInfoItems?.FirstOrDefault(x => x.IsSelected);
            m_DefaultConfigInfo = VirtualBtnManagementHelper.Instance.GetDefaultVirtualBtnData(AivmHelper.Instance.CurrentPackName, AivmHelper.Instance.Width, AivmHelper.Instance.Height);

            m_CurrentDescInfo = VirtualBtnManagementHelper.Instance.GetVMKeyDesc(AivmHelper.Instance.CurrentPackName);
            CanReset = m_DefaultConfigInfo.Any();
            cbx_virtualItems.ItemsSource = m_VirtualDataInfoItems;//虚拟按键UI与数据绑定
            // Same canvas passed for both arguments.
            dragControlsAnimate = new DragControlsAnimate(AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas, AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas);
            // Each palette child becomes a drag source; dropping one calls DragEventTrigger to
            // build the real button.
            foreach (var item in this.virtualControl_Panel.Children)
                dragControlsAnimate.Insert(item as FrameworkElement);

            dragControlsAnimate.DragEventTrigger += DragEventTrigger;
            dragControlsAnimate.InsertControlTrigger += DragControlsAnimate_InsertControlTrigger;

            List<KeyboardMap> keysConfig = null;
            if (m_CurrentConfigInfo != null)
            {
                keysConfig = VirtualBtnManagementHelper.Instance.GetVirtualBtnData(m_CurrentConfigInfo);
                cbx_virtualItems.SelectedItem = m_CurrentConfigInfo;
            }
            // Falls back to the defaults when no layout is selected or the selected one returns no
            // data.
            keysConfig ??= m_DefaultConfigInfo;


            // External settings apply only when they name this package, and only then can
            // ContinuityClick be disabled.
            if (AivmHelper.Instance.ExternalDataInfo?.pkgName == AivmHelper.Instance.CurrentPackName)
                CanContinuityClick = !AivmHelper.Instance.ExternalDataInfo.DisableVirtualContinuityClick;
            // Drawn last, after CanContinuityClick is final, because the draw filters on it.
            SetVirtualMapToControl(keysConfig);
        }

        /// <summary>
        /// 根据传入的数据初始化虚拟按键
        /// </summary>
        /// <param name="keysConfig"></param>
        private void SetVirtualMapToControl(List<KeyboardMap> keysConfig)
        {
            // A null list leaves the canvas as it is; an empty list only resets the drag sizing.
            if (keysConfig == null) return;
            dragControlsAnimate.DragSizeClear();

            foreach (KeyboardMap map in keysConfig)
            {
                // Entries whose keys the helper reports as conflicting, or with no data, are
                // dropped rather than drawn.
                if (VirtualBtnManagementHelper.Instance.IsConflict(map.Keys) || map.Data == null)
                {
                    continue;
                }
                if (!CanContinuityClick && map.Type == VirtualBtnType.ContinuityClick)
                {
                    continue;
                }
                // The button class comes from the enum value's description, created by reflection;
                // a null result skips the entry.
                VirtualBtnBase childElement = ReflectionHelper.CreateInstance<VirtualBtnBase>(EnumHelper.GetDescription(map.Type));
                if (childElement != null)
                {
                    // The button places itself from the stored map, the guest rotation and the VM
                    // width and height at scale 1; a null point means it could not be placed and
                    // it is skipped.
                    Point? resultPoint = childElement.SetObjectData(map, AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas, AivmHelper.Instance.GuestWindowRotation, AivmHelper.Instance.Width, AivmHelper.Instance.Height, 1d);
                    if (!resultPoint.HasValue) continue;
                    dragControlsAnimate.AddChildren(childElement, map.CanSize, resultPoint.Value, map.Stretch);
                    if (childElement.DescriptionData == null)
                        childElement.DescriptionData = m_CurrentDescInfo.ContainsKey(map.Type) ? m_CurrentDescInfo[map.Type] : new KeyBoardMouseDescriptionData(map.Type);
                    childElement.RemoveControlEventHandler += Btn_RemoveControlEventHandler;
                    // The drawn buttons start as unedited, and the change flag is reset after the
                    // loop, so a freshly loaded layout triggers no save prompt.
                    childElement.IsKeyValueChanged = false;
                }
            }
            dragControlsAnimate.ResetIsChangedState();
        }

        /// <summary>
        /// 将当前配置转换成虚拟按键数据
        /// </summary>
        /// <returns></returns>
        private List<KeyboardMap> GetVirtualMapFromControl()
        {
            List<KeyboardMap> keys = new List<KeyboardMap>();
            foreach (FrameworkElement element in AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children)
            {
                if (element is not VirtualBtnBase btnBase) continue;
                if (btnBase.IsKeyConflict) continue;
                var map = btnBase.GetObjectData(AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas);
                if (map != null)
                    keys.Add(map);
            }
            return keys;
        }

        private void DragControlsAnimate_InsertControlTrigger(FrameworkElement element)
        {
            // Any button dropped on the canvas disables its palette entry, if it is of a
            // single-instance kind.
            SetSingletonBtnStatus(element, false);
        }

        /// <summary>
        /// Only Direction, Observer, MouseTrigger and SightBead buttons change a flag; any other
        /// element is ignored.
        /// </summary>
        private void SetSingletonBtnStatus(FrameworkElement element, bool status)
        {
            if (element is VirtualDirectionBtn)
            {
                CanDirection = status;
            }

            if (element is VirtualObserverBtn)
            {
                CanObserver = status;
            }

            if (element is VirtualMouseTrigger)
            {
                CanMouseTrigger = status;
            }

            if (element is VirtualSightBeadBtn)
            {
                CanSightBead = status;
            }
        }

        /// <summary>
        /// 拖拽创建
        /// </summary>
        /// <param name="ShowControl"></param>
        public (FrameworkElement childElement, FrameworkElement DragShowControl, bool useSourceSize, int sizeType) DragEventTrigger(FrameworkElement ShowControl)
        {
            ImageTextButton dragShowControl = new ImageTextButton
            {
                Width = 100,
                Height = 100
            };
            bool useSourceSize = false;
            int sizeType = 0;
            var type = (VirtualBtnType)ShowControl.Tag;
            VirtualBtnBase virtualBtnBase = ReflectionHelper.CreateInstance<VirtualBtnBase>(EnumHelper.GetDescription(type));
            switch (type)
            {
                case VirtualBtnType.Direction:
                    // Direction and sight-bead drops keep the source size, told apart by sizeType
                    // 1 and 2; every other type uses 0.
                    useSourceSize = true;
                    sizeType = 1;
                    dragShowControl.Style = (Style)Resources["VirtualDirectionUserControl"];
                    break;
                case VirtualBtnType.Observer:
                    dragShowControl.Style = (Style)Resources["VirtualObserverUserControl"];

                    break;
                case VirtualBtnType.Customize:
                    dragShowControl.Style = (Style)Resources["VirtualCustomizeUserControl"];
                    break;
                case VirtualBtnType.CustomizeLine:
                    dragShowControl.Style = (Style)Resources["VirtualCustomizeLineUserControl"];
                    break;
                case VirtualBtnType.ContinuityClick:
                    dragShowControl.Style = (Style)Resources["VirtualContinuityClickUserControl"];
                    break;
                case VirtualBtnType.SightBead:
                    useSourceSize = true;
                    sizeType = 2;
                    dragShowControl.Style = (Style)Resources["VirtualSightBeadUserControl"];
                    break;
                case VirtualBtnType.MouseTrigger:
                    dragShowControl.Style = (Style)Resources["VirtualMouseTriggerUserControl"];
                    break;
                case VirtualBtnType.Skill:
                    dragShowControl.Style = (Style)Resources["VirtualSkillUserControl"];
                    break;
                default:
                    break;
            }
            // A newly dropped button starts selected and gets the same remove handler as loaded
            // buttons.
            virtualBtnBase.IsSelected = true;
            virtualBtnBase.DescriptionData = m_CurrentDescInfo.ContainsKey(type) ? m_CurrentDescInfo[type] : new KeyBoardMouseDescriptionData(type);
            virtualBtnBase.RemoveControlEventHandler += Btn_RemoveControlEventHandler;
            return (virtualBtnBase, dragShowControl, useSourceSize, sizeType);
        }

        /// <summary>
        /// 指定容器内是否存在该子类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool ContainsChildOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    return true;
                }

                if (ContainsChildOfType<T>(child))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Re-enables the palette entry for the removed button's kind, using the event source, then
        /// drops the sender from the canvas.
        /// </summary>
        private void Btn_RemoveControlEventHandler(object sender, RoutedEventArgs e)
        {
            SetSingletonBtnStatus(e.Source as FrameworkElement, true);
            dragControlsAnimate.RemoveChildren(sender as VirtualBtnBase);
        }

        /// <summary>
        /// Save writes the canvas into the current layout, creating and selecting one if none
        /// exists, then applies it to the VM and persists with true before the hide animation.
        /// </summary>
        private void save_setting(object sender, RoutedEventArgs e)
        {
            //保存当前数据

            if (m_CurrentConfigInfo == null)
            {
                m_CurrentConfigInfo = CreateData();
                m_CurrentConfigInfo.IsSelected = true;
            }
            SaveData();

            // Old key settings are cleared before the new map is applied, scaled by the current
            // fit.
            VirtualBtnManagementHelper.Instance.ClearSettingKeys();
            VirtualBtnManagementHelper.Instance.SetVirtualKeyMap(m_CurrentConfigInfo.KeyboardData, AivmHelper.Instance.AivmBoxWin?.virtualBtnCanvas, (float)AivmHelper.Instance.CurrentFit);
            VirtualBtnManagementHelper.Instance.Save(true);

            MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);

            CloseWindows(() =>
            {
                AivmHelper.Instance.SetVirtualCanvasVisibility(false);
            });
        }

        /// <summary>
        /// Replaces the canvas with the default layout and flags it changed, so quitting afterwards
        /// asks whether to keep it.
        /// </summary>
        private void Reset_click(object sender, RoutedEventArgs e)
        {
            //初始化控件
            InitControl();
            SetVirtualMapToControl(m_DefaultConfigInfo);
            // Set after drawing, because SetVirtualMapToControl clears the change flag when it
            // finishes.
            dragControlsAnimate.IsChanged = true;
        }

        /// <summary>
        /// Clears the helper's keys, every canvas button and the drag sizing, and re-enables all
        /// four single-instance palette entries.
        /// </summary>
        private void InitControl()
        {
            VirtualBtnManagementHelper.Instance.ClearSettingKeys();
            AivmHelper.Instance.AivmBoxWin.virtualBtnCanvas.Children.Clear();
            dragControlsAnimate.DragSizeClear();
            CanDirection = true;
            CanObserver = true;
            CanMouseTrigger = true;
            CanSightBead = true;
        }

        private void quit_setting(object sender, RoutedEventArgs e)

        {
            // Detached first so selection changes while closing cannot load another layout.
            cbx_virtualItems.SelectionChanged -= ComboBox_SelectionChanged;

            //配置文件与现有控件值不一致
            List<KeyboardMap> keysConfig = GetVirtualMapFromControl();
            if (dragControlsAnimate.GetControlIsChanged())
            {
                if (MessageBox.Show("当前配置已修改，是否需要保存？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    if (m_CurrentConfigInfo == null)
                    {
                        m_CurrentConfigInfo = CreateData();
                        m_CurrentConfigInfo.IsSelected = true;
                    }
                    SaveData(keysConfig);
                }
                else//不保存
                {
                    // Declining keeps the layout as last stored, or null when there is no current
                    // layout.
                    keysConfig = m_CurrentConfigInfo?.KeyboardData;
                }
            }
            else
            {
                if (m_VirtualDataInfoItems.Count == 0)
                {
                    // Nothing edited and no layouts saved: the defaults are applied; otherwise the
                    // canvas contents are applied unchanged.
                    keysConfig = m_DefaultConfigInfo;
                }
            }

            VirtualBtnManagementHelper.Instance.ClearSettingKeys();
            VirtualBtnManagementHelper.Instance.SetVirtualKeyMap(keysConfig, AivmHelper.Instance.AivmBoxWin?.virtualBtnCanvas, (float)AivmHelper.Instance.CurrentFit);
            VirtualBtnManagementHelper.Instance.Save(true);

            CloseWindows(() =>
            {
                AivmHelper.Instance.SetVirtualCanvasVisibility(false);
            });
        }

        /// <summary>
        /// The action runs only when the HideWindow storyboard completes; if that resource lookup
        /// yields null, neither the animation nor the action runs.
        /// </summary>
        private void CloseWindows(Action action)
        {
            Storyboard sb = (Storyboard)Resources["HideWindow"];
            if (sb != null)
            {
                sb.Completed += (object a, EventArgs b) =>
                {
                    action.Invoke();
                };
                sb.Begin(this);
            }
        }

        /// <summary>
        /// Clears the canvas and makes data current; with null the canvas stays empty. Otherwise it
        /// marks data as the package's only selected layout and draws its buttons.
        /// </summary>
        private void SelectItem(VirtualBtnDataInfo data)
        {
            InitControl();
            // Set before SelectedItem below, so the selection event it raises finds this layout
            // already current and returns early.
            m_CurrentConfigInfo = data;
            if (data == null) return;
            // The layout shown is the one Save and Quit hand to the VM, so the next load starts from it.
            VirtualBtnManagementHelper.Instance.CurrentUnSelectAll(AivmHelper.Instance.LastPackName);
            data.IsSelected = true;
            cbx_virtualItems.SelectedItem = m_CurrentConfigInfo;
            SetVirtualMapToControl(VirtualBtnManagementHelper.Instance.GetVirtualBtnData(m_CurrentConfigInfo));
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (ComboBox)sender;
            // Selection changes before the combo box has loaded are ignored.
            if (!item.IsLoaded) return;
            // Only the first newly selected item counts; reselecting the current layout does
            // nothing.
            var data = e.AddedItems.Count > 0 ? e.AddedItems[0] as VirtualBtnDataInfo : null;
            if (data == null || m_CurrentConfigInfo == data) return;
            // Offers to save unsaved edits to the current layout before the chosen one replaces it.
            if (dragControlsAnimate.GetControlIsChanged() && m_CurrentConfigInfo != null && MessageBox.Show("当前配置已修改，是否需要保存？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                SaveData(GetVirtualMapFromControl());
            // Loading the new layout discards any edits not saved above.
            SelectItem(data);
            e.Handled = true;
        }
    }
}

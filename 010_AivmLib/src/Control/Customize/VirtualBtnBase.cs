using AivmLib.Model;
using AivmLib.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace AivmLib.Control.Customize
{
    /// <summary>
    /// A virtual control on the VM window's canvas: its centre is where the touch lands, its keys make the touch.
    /// While selected it takes the next key pressed (NextKeys says how), and shows a × button that asks the editor
    /// to remove it. While it is on the canvas its keys are registered with VirtualBtnManagementHelper, which
    /// reports clashes; a clash that stays marks it IsKeyConflict (red), and the editor leaves it out of a save.
    /// </summary>
    public abstract class VirtualBtnBase : ContentControl
    {
        public const int VK_LBUTTON = 1, VK_RBUTTON = 2;
        protected readonly Grid Body = new Grid();
        protected int[] m_Keys;
        private readonly Border m_Border = new Border { CornerRadius = new CornerRadius(1000), BorderThickness = new Thickness(2), Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
        private readonly TextBlock m_KeyText = new TextBlock { Foreground = Brushes.White, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        private readonly System.Windows.Controls.Button m_RemoveButton = new System.Windows.Controls.Button { Content = "×", Width = 18, Height = 18, Padding = new Thickness(0), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
        private bool m_IsSelected;
        private KeyBoardMouseDescriptionData m_DescriptionData;

        /// <summary>keys: the control's keys until it is given others.</summary>
        protected VirtualBtnBase(double defaultSize, params int[] keys)
        {
            DefaultSize = Width = Height = defaultSize;
            m_Keys = keys;
            Focusable = true;
            m_Border.Child = m_KeyText;
            Body.Children.Add(m_Border);
            Body.Children.Add(m_RemoveButton);
            Content = Body;
            m_RemoveButton.Click += (s, e) => RemoveControlEventHandler?.Invoke(this, new RoutedEventArgs(ButtonBase.ClickEvent, this));
            UpdateLook();
        }

        public abstract VirtualBtnType Type { get; }

        /// <summary>Whether the user may resize the control (with the mouse wheel).</summary>
        public virtual bool CanSize => false;

        public double DefaultSize { get; }

        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                m_IsSelected = value;
                UpdateLook();
            }
        }

        /// <summary>Set when the control is given keys (or its line end is moved); the editor reads and clears it.</summary>
        public bool IsKeyValueChanged { get; set; }

        /// <summary>Whether its keys clash with those of a control placed or given keys before it.</summary>
        public bool IsKeyConflict => VirtualBtnManagementHelper.Instance.IsKeyConflict(this);

        public KeyBoardMouseDescriptionData DescriptionData
        {
            get => m_DescriptionData;
            set
            {
                m_DescriptionData = value;
                UpdateLook();
            }
        }

        /// <summary>Raised by the × button, with the control as sender and source.</summary>
        public event RoutedEventHandler RemoveControlEventHandler;

        /// <summary>The control as a layout entry, in guest pixels; null while the canvas has no size.</summary>
        public virtual KeyboardMap GetObjectData(Canvas canvas)
        {
            if (canvas.ActualWidth <= 0 || canvas.ActualHeight <= 0) return null;
            var (x, y) = ToGuest(canvas, new Point(Canvas.GetLeft(this) + Width / 2, Canvas.GetTop(this) + Height / 2));
            return new KeyboardMap { Type = Type, Keys = m_Keys, Data = new[] { x, y }, CanSize = CanSize, Stretch = Width / DefaultSize };
        }

        /// <summary>
        /// Takes a layout entry's keys and size (default size times scale) and returns where its centre goes on the
        /// canvas, for a guest of width x height shown turned by rotation; null when the entry has no point.
        /// </summary>
        public virtual Point? SetObjectData(KeyboardMap map, Canvas canvas, int rotation, int width, int height, double scale)
        {
            if (map.Data == null || map.Data.Length < 2 || width <= 0 || height <= 0) return null;
            if (map.Keys != null) m_Keys = map.Keys;
            Width = Height = DefaultSize * scale;
            UpdateLook();
            return ToCanvas(canvas, map.Data[0], map.Data[1], rotation, width, height);
        }

        /// <summary>The keys the control holds after the key vk is pressed while it is selected; null keeps them.</summary>
        protected virtual int[] NextKeys(int vk) => new[] { vk };

        /// <summary>The text shown on the control for its keys.</summary>
        protected virtual string KeyText() => string.Join("+", m_Keys.Where(k => k != 0).Select(KeyName));

        protected static string KeyName(int vk) => vk switch
        {
            VK_LBUTTON => "左键",
            VK_RBUTTON => "右键",
            _ => KeyInterop.KeyFromVirtualKey(vk).ToString(),
        };

        /// <summary>The modifiers held (as Ctrl, Shift, Alt) with vk; a modifier pressed alone is a key of its own.</summary>
        protected static int[] Combination(int vk)
        {
            if (VirtualBtnManagementHelper.IsModifier(vk)) return new[] { vk };
            var keys = new List<int>();
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) keys.Add(0x11);
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) keys.Add(0x10);
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)) keys.Add(0x12);
            keys.Add(vk);
            return keys.ToArray();
        }

        protected static (double X, double Y) ToGuest(Canvas canvas, Point p)
        {
            var vm = AivmHelper.Instance;
            return VirtualBtnManagementHelper.ViewToGuest(p.X / canvas.ActualWidth, p.Y / canvas.ActualHeight, vm.GuestWindowRotation, vm.Width, vm.Height);
        }

        protected static Point ToCanvas(Canvas canvas, double x, double y, int rotation, int width, int height)
        {
            var (fx, fy) = VirtualBtnManagementHelper.GuestToView(x, y, rotation, width, height);
            return new Point(fx * canvas.ActualWidth, fy * canvas.ActualHeight);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            TakeKey(e, true);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            TakeKey(e, false);
        }

        /// <summary>Gives the control the key the helper says it takes (a modifier alone only when released).</summary>
        private void TakeKey(KeyEventArgs e, bool down)
        {
            if (!IsSelected) return;
            int vk = VirtualBtnManagementHelper.Instance.KeyTaken(KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key), down);
            int[] keys = vk == 0 ? null : NextKeys(vk);
            if (keys == null) return;
            // Reported before the keys change, so the editor removes only the other controls holding them.
            if (VisualParent != null)
                VirtualBtnManagementHelper.Instance.SetSettingKeys(this, keys, Type);
            m_Keys = keys;
            IsKeyValueChanged = true;
            UpdateLook();
            UpdateLooks(VisualParent);
            e.Handled = true;
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            if (VisualParent == null)
                VirtualBtnManagementHelper.Instance.RemoveSettingKeys(this);
            else
                VirtualBtnManagementHelper.Instance.SetSettingKeys(this, m_Keys, Type);
            UpdateLooks(VisualParent ?? oldParent);
        }

        /// <summary>Redraws the controls on the canvas, whose clash marks may have changed.</summary>
        private static void UpdateLooks(DependencyObject canvas)
        {
            foreach (var btn in (canvas as Panel)?.Children.OfType<VirtualBtnBase>() ?? Enumerable.Empty<VirtualBtnBase>())
                btn.UpdateLook();
        }

        protected void UpdateLook()
        {
            string keys = KeyText();
            m_KeyText.Text = keys.Length > 0 ? keys : DescriptionData?.Title;
            ToolTip = DescriptionData?.Description ?? DescriptionData?.Title;
            m_Border.BorderBrush = IsKeyConflict ? Brushes.Red : IsSelected ? Brushes.DeepSkyBlue : Brushes.White;
            m_RemoveButton.Visibility = IsSelected ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

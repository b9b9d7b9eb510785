using AivmLib.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AivmLib.Control.Customize
{
    /// <summary>
    /// The direction pad: its four keys (W, A, S, D at first) push the touch from its centre up, left, down and
    /// right, as far as its radius (Data[2]). Keys pressed while it is selected fill the four places in turn.
    /// </summary>
    public class VirtualDirectionBtn : VirtualBtnBase
    {
        private int m_Slot;

        public VirtualDirectionBtn() : base(100, 0x57, 0x41, 0x53, 0x44) { }

        public override VirtualBtnType Type => VirtualBtnType.Direction;
        public override bool CanSize => true;

        protected override int[] NextKeys(int vk)
        {
            int[] keys = m_Keys.Length == 4 ? (int[])m_Keys.Clone() : new int[4];
            keys[m_Slot] = vk;
            m_Slot = (m_Slot + 1) % 4;
            return keys;
        }

        protected override string KeyText()
        {
            return m_Keys.Length == 4 ? $"{KeyName(m_Keys[0])}\n{KeyName(m_Keys[1])}   {KeyName(m_Keys[3])}\n{KeyName(m_Keys[2])}" : "";
        }

        public override KeyboardMap GetObjectData(Canvas canvas)
        {
            var map = base.GetObjectData(canvas);
            if (map == null) return null;
            var vm = AivmHelper.Instance;
            double shownWidth = vm.GuestWindowRotation % 180 == 0 ? vm.Width : vm.Height;
            map.Data = new[] { map.Data[0], map.Data[1], Width / 2 * shownWidth / canvas.ActualWidth };
            return map;
        }
    }

    /// <summary>A key or key combination that taps its point.</summary>
    public class VirtualCustomizeBtn : VirtualBtnBase
    {
        public VirtualCustomizeBtn() : base(60) { }
        public override VirtualBtnType Type => VirtualBtnType.Customize;
        public int[] Key => m_Keys;
        protected override int[] NextKeys(int vk) => Combination(vk);
    }

    /// <summary>A key or key combination that taps its point again and again while held.</summary>
    public class VirtualContinuityClickBtn : VirtualBtnBase
    {
        public VirtualContinuityClickBtn() : base(60) { }
        public override VirtualBtnType Type => VirtualBtnType.ContinuityClick;
        public int[] Key => m_Keys;
        protected override int[] NextKeys(int vk) => Combination(vk);
    }

    /// <summary>A skill key: pressed, it holds its point and the mouse aims the skill; released, it lets go.</summary>
    public class VirtualSkillBtn : VirtualBtnBase
    {
        public VirtualSkillBtn() : base(60) { }
        public override VirtualBtnType Type => VirtualBtnType.Skill;
        public int Key => m_Keys.Length > 0 ? m_Keys[0] : 0;
    }

    /// <summary>The sight bead: its key switches mouse aiming on and off; the mouse then turns the view around its point.</summary>
    public class VirtualSightBeadBtn : VirtualBtnBase
    {
        public VirtualSightBeadBtn() : base(100) { }
        public override VirtualBtnType Type => VirtualBtnType.SightBead;
        public override bool CanSize => true;
    }

    /// <summary>The left mouse button taps its point (fire).</summary>
    public class VirtualMouseTrigger : VirtualBtnBase
    {
        public VirtualMouseTrigger() : base(60, VK_LBUTTON) { }
        public override VirtualBtnType Type => VirtualBtnType.MouseTrigger;
        protected override int[] NextKeys(int vk) => null;
    }

    /// <summary>While the right mouse button is held, the mouse drags the view from its point.</summary>
    public class VirtualPerspectiveBtn : VirtualBtnBase
    {
        public VirtualPerspectiveBtn() : base(60, VK_RBUTTON) { }
        public override VirtualBtnType Type => VirtualBtnType.Perspective;
        protected override int[] NextKeys(int vk) => null;
    }

    /// <summary>While its key is held, the mouse looks around from its point without turning the character.</summary>
    public class VirtualObserverBtn : VirtualBtnBase
    {
        public VirtualObserverBtn() : base(60) { }
        public override VirtualBtnType Type => VirtualBtnType.Observer;
    }

    /// <summary>A key that swipes from its point to the line's end (Data[2], Data[3]), which is dragged by its handle.</summary>
    public class VirtualCustomizeLineBtn : VirtualBtnBase
    {
        private readonly Line m_Line = new Line { Stroke = Brushes.White, StrokeThickness = 2, IsHitTestVisible = false };
        private readonly Thumb m_Thumb = new Thumb { Width = 16, Height = 16 };
        private Vector m_End = new Vector(80, 0);

        public VirtualCustomizeLineBtn() : base(60)
        {
            Body.Children.Insert(0, new Canvas { Children = { m_Line, m_Thumb } });
            m_Thumb.DragDelta += (s, e) =>
            {
                m_End += new Vector(e.HorizontalChange, e.VerticalChange);
                PlaceEnd();
                IsKeyValueChanged = true;
            };
            SizeChanged += (s, e) => PlaceEnd();
            PlaceEnd();
        }

        public override VirtualBtnType Type => VirtualBtnType.CustomizeLine;

        public override KeyboardMap GetObjectData(Canvas canvas)
        {
            var map = base.GetObjectData(canvas);
            if (map == null) return null;
            var (x, y) = ToGuest(canvas, new Point(Canvas.GetLeft(this) + Width / 2 + m_End.X, Canvas.GetTop(this) + Height / 2 + m_End.Y));
            map.Data = new[] { map.Data[0], map.Data[1], x, y };
            return map;
        }

        public override Point? SetObjectData(KeyboardMap map, Canvas canvas, int rotation, int width, int height, double scale)
        {
            Point? start = base.SetObjectData(map, canvas, rotation, width, height, scale);
            if (start.HasValue && map.Data.Length >= 4)
                m_End = ToCanvas(canvas, map.Data[2], map.Data[3], rotation, width, height) - start.Value;
            PlaceEnd();
            return start;
        }

        private void PlaceEnd()
        {
            double c = Width / 2;
            m_Line.X1 = m_Line.Y1 = c;
            m_Line.X2 = c + m_End.X;
            m_Line.Y2 = c + m_End.Y;
            Canvas.SetLeft(m_Thumb, m_Line.X2 - m_Thumb.Width / 2);
            Canvas.SetTop(m_Thumb, m_Line.Y2 - m_Thumb.Height / 2);
        }
    }
}

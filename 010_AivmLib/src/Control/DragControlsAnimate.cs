/*
 * Turns palette items into virtual controls on the drop canvas and tracks their later edits. A
 * left press on a registered source records where it started, and a move past the system drag
 * distance asks DragEventTrigger for the control and its preview. It then runs DoDragDrop, during
 * which the drop canvas's DragOver and Drop handlers read m_Drag. AddChildren attaches the mouse
 * handlers that select, move and resize a placed control, and RemoveChildren detaches them. The
 * layout counts as changed when IsChanged is set or any control on the canvas has
 * IsKeyValueChanged.
 */
using AivmLib.Control.Customize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AivmLib.Control
{
    /// <summary>
    /// Drag and drop of virtual controls over the VM window's canvas. Palette items registered with Insert are
    /// dragged onto the drop canvas: DragEventTrigger makes the control and its preview, the preview follows the
    /// mouse on the drag canvas, and the drop places the control (AddChildren raises InsertControlTrigger). A placed control
    /// is selected and moved with the left button, and a resizable one resized with the wheel. Placing, moving,
    /// resizing and removing mark the layout changed, as does a key given to a control.
    /// </summary>
    public class DragControlsAnimate
    {
        /// <summary>
        /// Drags started here carry this format; IsOwnDrag also requires the payload to be a
        /// registered source, so drags from elsewhere are ignored.
        /// </summary>
        private const string DragFormat = "AivmLib.VirtualControl";
        /// <summary>
        /// The smallest width and height the mouse wheel can shrink a resizable control to.
        /// </summary>
        private const double MinSize = 40;
        private readonly Canvas m_DragCanvas;
        private readonly Canvas m_DropCanvas;
        private readonly HashSet<FrameworkElement> m_Sources = new HashSet<FrameworkElement>();
        private readonly HashSet<FrameworkElement> m_SizeChildren = new HashSet<FrameworkElement>();
        /// <summary>
        /// Filled only for the span of one DoDragDrop call; its default, with null elements, means
        /// no drag of ours is in progress.
        /// </summary>
        private (FrameworkElement childElement, FrameworkElement DragShowControl, bool useSourceSize, int sizeType) m_Drag;
        /// <summary>
        /// The press position in window coordinates, as GetPosition(null) gives it, so it can be
        /// compared with later moves on the same source.
        /// </summary>
        private Point m_PressPoint;
        private FrameworkElement m_Moving;
        /// <summary>
        /// The last canvas point applied to m_Moving; each move shifts the control by the change
        /// since this point, so the control keeps its offset from the cursor.
        /// </summary>
        private Point m_MovePoint;

        public DragControlsAnimate(Canvas dragCanvas, Canvas dropCanvas)
        {
            m_DragCanvas = dragCanvas;
            m_DropCanvas = dropCanvas;
            // Without AllowDrop the canvas receives no DragOver or Drop events.
            dropCanvas.AllowDrop = true;
            dropCanvas.DragOver += DropCanvas_DragOver;
            dropCanvas.DragLeave += (s, e) => HidePreview();
            dropCanvas.Drop += DropCanvas_Drop;
            dropCanvas.MouseLeftButtonDown += (s, e) =>
            {
                // Only a click on the bare canvas clears the selection; a press on a placed
                // control is marked handled before it gets here.
                if (e.OriginalSource == dropCanvas) Select(null);
            };
        }

        /// <summary>Makes the control for a palette item being dragged: the control, its preview, whether the control takes the preview's size, and its size kind (0: fixed size, else resizable).</summary>
        public event Func<FrameworkElement, (FrameworkElement childElement, FrameworkElement DragShowControl, bool useSourceSize, int sizeType)> DragEventTrigger;

        /// <summary>Raised when a control has been placed on the canvas, dropped or loaded.</summary>
        public event Action<FrameworkElement> InsertControlTrigger;

        public bool IsChanged { get; set; }

        /// <summary>Registers a palette item as a drag source.</summary>
        public void Insert(FrameworkElement source)
        {
            // HashSet.Add returns false for a source that is already registered, so its handlers
            // are never attached twice.
            if (source == null || !m_Sources.Add(source)) return;
            source.PreviewMouseLeftButtonDown += (s, e) => m_PressPoint = e.GetPosition(null);
            source.PreviewMouseMove += Source_PreviewMouseMove;
        }

        /// <summary>Places a control centred on the point, its size multiplied by stretch (when above 0).</summary>
        public void AddChildren(FrameworkElement element, bool canSize, Point point, double stretch)
        {
            // For example, stretch 1.5 turns a 60-wide control into 90 wide; zero or a negative
            // stretch leaves the size as it is.
            if (stretch > 0)
            {
                element.Width *= stretch;
                element.Height *= stretch;
            }
            // Canvas positions are top-left corners, so half the (stretched) size is subtracted to
            // centre the control on the point.
            Canvas.SetLeft(element, point.X - element.Width / 2);
            Canvas.SetTop(element, point.Y - element.Height / 2);
            if (canSize) m_SizeChildren.Add(element);
            element.MouseLeftButtonDown += Child_MouseLeftButtonDown;
            element.MouseMove += Child_MouseMove;
            element.MouseLeftButtonUp += Child_MouseLeftButtonUp;
            element.MouseWheel += Child_MouseWheel;
            m_DropCanvas.Children.Add(element);
            // AddChildren itself does not set IsChanged: a drop sets it afterwards, while loading
            // a layout does not.
            InsertControlTrigger?.Invoke(element);
        }

        public void RemoveChildren(FrameworkElement element)
        {
            element.MouseLeftButtonDown -= Child_MouseLeftButtonDown;
            element.MouseMove -= Child_MouseMove;
            element.MouseLeftButtonUp -= Child_MouseLeftButtonUp;
            element.MouseWheel -= Child_MouseWheel;
            m_SizeChildren.Remove(element);
            // Forgets a move in progress, so later mouse events do not shift a control that has
            // left the canvas.
            if (m_Moving == element) m_Moving = null;
            m_DropCanvas.Children.Remove(element);
            IsChanged = true;
        }

        /// <summary>Forgets the placed controls' move and resize state (after the canvas was cleared).</summary>
        public void DragSizeClear()
        {
            m_SizeChildren.Clear();
            m_Moving = null;
            HidePreview();
        }

        public bool GetControlIsChanged()
        {
            // Key changes are kept on each control, not here, so both must be checked.
            return IsChanged || m_DropCanvas.Children.OfType<VirtualBtnBase>().Any(x => x.IsKeyValueChanged);
        }

        public void ResetIsChangedState()
        {
            IsChanged = false;
            foreach (var item in m_DropCanvas.Children.OfType<VirtualBtnBase>())
                item.IsKeyValueChanged = false;
        }

        private void Source_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var source = (FrameworkElement)sender;
            Vector moved = e.GetPosition(null) - m_PressPoint;
            // The drag starts once the move reaches the minimum on either axis; with both minimums
            // at 4, a move of (3, 2) returns and (5, 0) starts.
            if (e.LeftButton != MouseButtonState.Pressed || DragEventTrigger == null
                || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
                return;
            m_Drag = DragEventTrigger(source);
            if (m_Drag.childElement == null || m_Drag.DragShowControl == null) return;
            // The preview lies under the cursor, so it must not be hit-testable, or it would take
            // the drag events meant for the drop canvas.
            m_Drag.DragShowControl.IsHitTestVisible = false;
            m_Drag.DragShowControl.Opacity = 0.7;
            // DoDragDrop blocks until the drop or cancel, and DragOver and Drop run inside it;
            // this is why m_Drag is reset only after it returns.
            DragDrop.DoDragDrop(source, new DataObject(DragFormat, source), DragDropEffects.Copy);
            HidePreview();
            m_Drag = default;
        }

        private bool IsOwnDrag(DragEventArgs e)
        {
            return m_Drag.childElement != null && e.Data.GetDataPresent(DragFormat) && m_Sources.Contains(e.Data.GetData(DragFormat));
        }

        private void DropCanvas_DragOver(object sender, DragEventArgs e)
        {
            if (!IsOwnDrag(e)) return;
            var show = m_Drag.DragShowControl;
            // The preview is added on the first DragOver and removed by HidePreview on leave, drop
            // or the end of the drag.
            if (show.Parent == null) m_DragCanvas.Children.Add(show);
            Point p = e.GetPosition(m_DragCanvas);
            Canvas.SetLeft(show, p.X - show.Width / 2);
            Canvas.SetTop(show, p.Y - show.Height / 2);
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }

        private void DropCanvas_Drop(object sender, DragEventArgs e)
        {
            if (!IsOwnDrag(e)) return;
            var (child, show, useSourceSize, sizeType) = m_Drag;
            HidePreview();
            // When useSourceSize is set, the control takes the preview's size before it is centred
            // on the drop point.
            if (useSourceSize)
            {
                child.Width = show.Width;
                child.Height = show.Height;
            }
            // A sizeType above 0 makes the control resizable with the wheel; a stretch of 1 keeps
            // its size.
            AddChildren(child, sizeType > 0, e.GetPosition(m_DropCanvas), 1);
            IsChanged = true;
            Select(child);
            e.Handled = true;
        }

        private void HidePreview()
        {
            if (m_Drag.DragShowControl?.Parent is Panel panel)
                panel.Children.Remove(m_Drag.DragShowControl);
        }

        private void Select(FrameworkElement element)
        {
            // Afterwards at most one control is selected, and none when element is null. Focus
            // lets the selected control receive the keys it takes.
            foreach (var item in m_DropCanvas.Children.OfType<VirtualBtnBase>())
                item.IsSelected = item == element;
            element?.Focus();
        }

        private void Child_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse capture keeps moves reaching the control when the cursor leaves it. Handled
            // stops the canvas from clearing the selection.
            m_Moving = (FrameworkElement)sender;
            Select(m_Moving);
            m_MovePoint = e.GetPosition(m_DropCanvas);
            m_Moving.CaptureMouse();
            e.Handled = true;
        }

        private void Child_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_Moving != sender || e.LeftButton != MouseButtonState.Pressed) return;
            Point p = e.GetPosition(m_DropCanvas);
            // The pointer is clamped to the canvas, so once the cursor leaves the canvas further
            // moves on that side stop shifting the control.
            p = new Point(Math.Clamp(p.X, 0, m_DropCanvas.ActualWidth), Math.Clamp(p.Y, 0, m_DropCanvas.ActualHeight));
            Vector moved = p - m_MovePoint;
            // A zero change returns early, so a press without movement does not mark the layout
            // changed.
            if (moved.X == 0 && moved.Y == 0) return;
            Canvas.SetLeft(m_Moving, Canvas.GetLeft(m_Moving) + moved.X);
            Canvas.SetTop(m_Moving, Canvas.GetTop(m_Moving) + moved.Y);
            m_MovePoint = p;
            IsChanged = true;
        }

        private void Child_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_Moving != sender) return;
            m_Moving.ReleaseMouseCapture();
            m_Moving = null;
        }

        private void Child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var element = (FrameworkElement)sender;
            if (!m_SizeChildren.Contains(element)) return;
            // Each notch multiplies the size by 1.1 or divides it by 1.1: width 100 becomes 110 or
            // about 90.9, and never less than 40. Width sets both sides, which keeps the control
            // square.
            double size = Math.Max(MinSize, element.Width * (e.Delta > 0 ? 1.1 : 1 / 1.1));
            // Shifting by half the size change keeps the centre in place; growing from 100 to 110
            // moves left and top by -5.
            Canvas.SetLeft(element, Canvas.GetLeft(element) + (element.Width - size) / 2);
            Canvas.SetTop(element, Canvas.GetTop(element) + (element.Height - size) / 2);
            element.Width = element.Height = size;
            IsChanged = true;
            e.Handled = true;
        }
    }
}

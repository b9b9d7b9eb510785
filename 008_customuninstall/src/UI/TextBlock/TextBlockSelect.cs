/*
 * Renders Text2 with each URL turned into a clickable hyperlink and adds mouse selection, copy and
 * select-all. A selection is a TextRange over the inlines, painted by setting SelectionBrush as
 * its background. A mouse press stores a start position and captures the mouse, each captured move
 * rebuilds and repaints the range, and release ends capture and takes keyboard focus. Ctrl+C,
 * Ctrl+A and a context menu call Copy and SelectAll, and losing focus clears the highlight.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace custom_uninstall.UI.TextBlock
{
    public class TextBlockSelect : System.Windows.Controls.TextBlock
    {
        /// <summary>
        /// White by default, applied as the Background of the selected inlines.
        /// </summary>
        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register(
         "SelectionBrush", typeof(Brush), typeof(TextBlockSelect),
         new FrameworkPropertyMetadata(Brushes.White)
         );

        /// <summary>
        /// Only writing Text2 runs the URL parsing; setting Text directly bypasses it.
        /// </summary>
        public static readonly DependencyProperty Text2Property = DependencyProperty.Register(
            "Text2", typeof(string), typeof(TextBlockSelect),
            new FrameworkPropertyMetadata(OnText2PropertyChanged)
            );

        public TextRange Selection { get; private set; }
        public bool HasSelection
        {
            get { return Selection != null && !Selection.IsEmpty; }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue(SelectionBrushProperty); }
            set { SetValue(SelectionBrushProperty, value); }
        }
        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        /// <summary>
        /// Null or empty clears both Text and Inlines. A non-empty value replaces the existing
        /// inlines.
        /// </summary>
        private static void OnText2PropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is TextBlockSelect)
            {
                TextBlockSelect txt = (TextBlockSelect)sender;
                if (args.NewValue != null)
                {
                    string value = args.NewValue.ToString();
                    if (string.IsNullOrEmpty(value))
                    {
                        txt.Text = "";
                        txt.Inlines.Clear();
                        return;
                    }
                    txt.Inlines.Clear();
                    txt.AddInlines(value);
                }
                else
                {
                    txt.Text = "";
                    txt.Inlines.Clear();
                }
            }
        }

        private static void link_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens the absolute URI, so the system's handler for that scheme runs.
            Process.Start(new ProcessStartInfo((sender as Hyperlink).NavigateUri.AbsoluteUri) { UseShellExecute = true });
        }

        public void AddInlines(string value)
        {
            // A match is a run of letters, then ://, then everything up to the next whitespace, so
            // punctuation attached to a URL stays in the link.
            const string urlPattern = @"[a-zA-z]+://[^\s]*";
            Regex regex = new Regex(urlPattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var list = regex.Matches(value);
            List<Tuple<int, int, string>> listdata = new List<Tuple<int, int, string>>();
            foreach (Match m in list)
            {
                listdata.Add(new Tuple<int, int, string>(m.Index, m.Value.Length, m.Value));
            }
            if (listdata.Count > 0)
            {
                for (int i = 0; i < listdata.Count; i++)
                {
                    if (i == 0)
                    {
                        // This is the text before the first link. An empty prefix becomes one
                        // space, so a string starting with a URL gets a leading space.
                        string v = value.Substring(0, listdata[0].Item1);
                        if (string.IsNullOrEmpty(v))
                            v = " ";
                        Inlines.Add(new Run { Text = v });
                        AddHyperlink(listdata[0].Item3);
                    }
                    else
                    {
                        var j = listdata[i - 1].Item1 + listdata[i - 1].Item2;
                        Inlines.Add(new Run { Text = value.Substring(j, listdata[i].Item1 - j) });
                        AddHyperlink(listdata[i].Item3);
                    }
                    if (i == listdata.Count - 1)
                    {
                        // The tail after the last link is added, or one space if there is none.
                        var endtxt = value.Substring(listdata[i].Item1 + listdata[i].Item2);
                        if (string.IsNullOrEmpty(endtxt))
                            endtxt = " ";
                        Inlines.Add(new Run { Text = endtxt });
                    }
                }
            }
            else
            {
                this.Inlines.Clear();
                this.Text = value;
            }
        }

        private void AddHyperlink(string value)
        {
            try
            {
                Hyperlink link = new Hyperlink();
                // A string the Uri parser rejects throws here, and the catch adds it as a plain
                // Run so the text still shows.
                link.NavigateUri = new Uri(value);
                link.Click += new RoutedEventHandler(link_Click);
                link.Inlines.Add(new Run { Text = value });
                this.Inlines.Add(link);
            }
            catch
            {
                this.Inlines.Add(new Run { Text = value });
            }
        }
        public TextBlockSelect()
        {
            // Keyboard focus is needed for the Ctrl shortcuts in OnKeyUp and for clearing on focus
            // loss.
            this.Focusable = true;
            InitMenu();
        }

        private MenuItem copyMenu;
        private MenuItem selectAllMenu;
        private void InitMenu()
        {
            var contextMenu = new ContextMenu();
            this.ContextMenu = contextMenu;

            copyMenu = new MenuItem();
            copyMenu.Header = "复制";
            copyMenu.InputGestureText = "Ctrl + C";
            copyMenu.Click += (ss, ee) =>
            {
                this.Copy();
            };
            contextMenu.Items.Add(copyMenu);
            selectAllMenu = new MenuItem();
            selectAllMenu.Header = "全选";
            selectAllMenu.InputGestureText = "Ctrl + A";
            selectAllMenu.Click += (ss, ee) =>
            {
                this.SelectAll();
            };
            contextMenu.Items.Add(selectAllMenu);


            this.ContextMenuOpening += new ContextMenuEventHandler(contextMenu_ContextMenuOpening);
        }

        private void contextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Copy is enabled only with a non-empty selection; Select All stays enabled.
            copyMenu.IsEnabled = this.HasSelection;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Taking focus on release lets the shortcuts reach this element right after a drag.
            Keyboard.Focus(this);
            ReleaseMouseCapture();
            base.OnMouseLeftButtonUp(e);
        }

        TextPointer startPos;
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(this);
            // With snapToText true, a click between characters or past the end still gets the
            // nearest text position.
            startPos = GetPositionFromPoint(point, true);
            CaptureMouse();
            base.OnMouseLeftButtonDown(e);
        }

        TextPointer endPos;
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Point point = e.GetPosition(this);
                endPos = GetPositionFromPoint(point, true);
                // The old highlight is removed from all content before the new range is painted,
                // so shrinking a drag leaves no stale background.
                ClearSelection();

                // A drag to the left gives a start after the end; TextRange orders its two ends.
                Selection = new TextRange(this.startPos, this.endPos);
                Selection.ApplyPropertyValue(TextElement.BackgroundProperty, this.SelectionBrush);
                CommandManager.InvalidateRequerySuggested();
                OnSelectionChanged(EventArgs.Empty);
            }
            base.OnMouseMove(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // The comparison is exact, so Ctrl held together with Shift or Alt triggers nothing.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.C)
                {
                    Copy();
                }
                else if (e.Key == Key.A)
                {
                    SelectAll();
                }
            }
            base.OnKeyUp(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ClearSelection();
        }

        public bool Copy()
        {
            if (HasSelection)
            {
                // Only the plain text of the range is copied. With nothing selected, the clipboard
                // is left unchanged and false is returned.
                Clipboard.SetDataObject(Selection.Text);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ClearSelection()
        {
            // Background is cleared across the whole content, which also removes any background
            // set on inlines by other means.
            new TextRange(this.ContentStart, this.ContentEnd).ApplyPropertyValue(TextElement.BackgroundProperty, null);
            Selection = null;
        }

        public void SelectAll()
        {
            // SelectAll does not raise SelectionChanged; only a mouse drag does.
            Selection = new TextRange(this.ContentStart, this.ContentEnd);
            Selection.ApplyPropertyValue(TextElement.BackgroundProperty, this.SelectionBrush);
        }
        public event EventHandler SelectionChanged;
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            var handler = SelectionChanged;
            if (handler != null)
                handler(this, e);
        }

    }
}

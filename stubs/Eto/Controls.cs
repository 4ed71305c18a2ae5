// Stand-in for Eto.Forms (Rhino's UI toolkit, not served by any registry here): the Drawable with its paint and
// mouse events, the common controls, table/stack layouts and context menus, each a Mono WinForms control.
using System;
using System.Collections.ObjectModel;
using Eto.Drawing;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.Forms
{
    /// <summary>A collection that hands each added item on (to the native control).</summary>
    internal sealed class AddingCollection<T> : Collection<T>
    {
        private readonly Action<T> _added;

        internal AddingCollection(Action<T> added)
        {
            _added = added;
        }

        /// <summary>
        /// Only insertion reaches the native control, so removing, clearing or replacing an item
        /// leaves the WinForms control in place, unlike Eto, whose collections also detach removed
        /// controls.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _added(item);
        }
    }

    [Flags]
    public enum MouseButtons
    {
        None = 0, Primary = 1, Alternate = 2
    }

    [Flags]
    public enum Keys
    {
        None = 0, Shift = 0x10000, Control = 0x20000
    }

    public class MouseEventArgs : EventArgs
    {
        internal MouseEventArgs(MouseButtons buttons, Keys modifiers, PointF location, SizeF delta)
        {
            Buttons = buttons;
            Modifiers = modifiers;
            Location = location;
            Delta = delta;
        }

        public MouseButtons Buttons { get; }
        public Keys Modifiers { get; }
        public PointF Location { get; }
        public SizeF Delta { get; }
        public bool Handled { get; set; }
    }

    public class PaintEventArgs : EventArgs
    {
        internal PaintEventArgs(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; }
    }

    internal sealed class DrawableControl : swf.Control
    {
        internal DrawableControl()
        {
            SetStyle(swf.ControlStyles.AllPaintingInWmPaint | swf.ControlStyles.OptimizedDoubleBuffer
                | swf.ControlStyles.UserPaint | swf.ControlStyles.ResizeRedraw
                | swf.ControlStyles.SupportsTransparentBackColor | swf.ControlStyles.Selectable, true);
        }
    }

    /// <summary>
    /// A double-buffered WinForms control whose Paint and mouse events reach the Eto handlers. Modifiers are the
    /// keyboard's plus those of the last KeyDown/KeyUp the control received; it takes the focus when the mouse
    /// enters it (if MouseWheel is handled), so the wheel follows the pointer.
    /// </summary>
    public class Drawable : Control
    {
        private swf.Keys _keyModifiers;

        public Drawable() : base(new DrawableControl())
        {
            var n = Native;
            n.Paint += (s, e) =>
            {
                using (var g = new Graphics(e.Graphics, false))
                    Paint?.Invoke(this, new PaintEventArgs(g));
            };
            n.MouseDown += (s, e) =>
            {
                n.Focus();
                Raise(MouseDown, e);
            };
            n.MouseUp += (s, e) => Raise(MouseUp, e);
            n.MouseMove += (s, e) => Raise(MouseMove, e);
            n.MouseDoubleClick += (s, e) => Raise(MouseDoubleClick, e);
            n.MouseWheel += (s, e) =>
            {
                var args = Raise(MouseWheel, e);
                if (e is swf.HandledMouseEventArgs h)
                    h.Handled = args.Handled;
            };
            n.MouseEnter += (s, e) =>
            {
                if (MouseWheel != null)
                    n.Focus();
                RaiseAtCursor(MouseEnter);
            };
            n.MouseLeave += (s, e) => RaiseAtCursor(MouseLeave);
            n.KeyDown += (s, e) => _keyModifiers = e.Modifiers;
            n.KeyUp += (s, e) => _keyModifiers = e.Modifiers;
        }

        public event EventHandler<PaintEventArgs> Paint;
        public event EventHandler<MouseEventArgs> MouseDown;
        public event EventHandler<MouseEventArgs> MouseUp;
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<MouseEventArgs> MouseDoubleClick;
        public event EventHandler<MouseEventArgs> MouseWheel;
        public event EventHandler<MouseEventArgs> MouseEnter;
        public event EventHandler<MouseEventArgs> MouseLeave;

        private MouseEventArgs Raise(EventHandler<MouseEventArgs> handler, swf.MouseEventArgs e)
        {
            var args = new MouseEventArgs(ToButtons(e.Button), Modifiers(), new PointF(e.X, e.Y), new SizeF(0, e.Delta / 120f));
            handler?.Invoke(this, args);
            return args;
        }

        private void RaiseAtCursor(EventHandler<MouseEventArgs> handler)
        {
            var p = Native.PointToClient(swf.Cursor.Position);
            handler?.Invoke(this, new MouseEventArgs(ToButtons(swf.Control.MouseButtons), Modifiers(), new PointF(p.X, p.Y), SizeF.Empty));
        }

        /// <summary>
        /// Only Shift and Control are mapped, so Alt is never reported here, unlike Eto, whose Keys
        /// also has Alt.
        /// </summary>
        private Keys Modifiers()
        {
            var m = swf.Control.ModifierKeys | _keyModifiers;
            return (m.HasFlag(swf.Keys.Shift) ? Keys.Shift : Keys.None) | (m.HasFlag(swf.Keys.Control) ? Keys.Control : Keys.None);
        }

        /// <summary>
        /// Only the left and right buttons are mapped, so a middle-button press arrives with
        /// Buttons None, whereas Eto reports MouseButtons.Middle.
        /// </summary>
        private static MouseButtons ToButtons(swf.MouseButtons b) =>
            (b.HasFlag(swf.MouseButtons.Left) ? MouseButtons.Primary : MouseButtons.None)
            | (b.HasFlag(swf.MouseButtons.Right) ? MouseButtons.Alternate : MouseButtons.None);
    }

    public enum VerticalAlignment
    {
        Top, Center
    }

    public class Label : Control
    {
        /// <summary>
        /// Until they are set, TextColor reads as transparent black and Font as null, whereas Eto
        /// reports the system text colour and font.
        /// </summary>
        private Color _textColor;
        private Font _font;
        private VerticalAlignment _verticalAlignment;

        public Label() : base(new swf.Label { AutoSize = true })
        {
        }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                Native.ForeColor = value.ToSD();
            }
        }

        public Font Font
        {
            get => _font;
            set
            {
                _font = value;
                Native.Font = value.Native;
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                _verticalAlignment = value;
                ((swf.Label)Native).TextAlign = value == VerticalAlignment.Center
                    ? sd.ContentAlignment.MiddleLeft : sd.ContentAlignment.TopLeft;
            }
        }
    }

    public class Button : Control
    {
        public Button() : base(new swf.Button())
        {
            Native.Click += (s, e) => Click?.Invoke(this, EventArgs.Empty);
        }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public event EventHandler<EventArgs> Click;
    }

    public class CheckBox : Control
    {
        public CheckBox() : base(new swf.CheckBox { AutoSize = true })
        {
        }

        private swf.CheckBox Box => (swf.CheckBox)Native;

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public bool? Checked
        {
            get => Box.Checked;
            // Null is stored as unchecked and the getter never yields null, unlike Eto, where null
            // is the indeterminate third state.
            set => Box.Checked = value ?? false;
        }
    }

    /// <summary>A NumericUpDown; values outside Min/Max are clamped.</summary>
    public class NumericStepper : Control
    {
        /// <summary>
        /// The range starts at WinForms' 0 to 100, not Eto's unbounded default, and values pass
        /// through decimal, so setting double.MinValue or double.MaxValue as a bound throws
        /// OverflowException here.
        /// </summary>
        public NumericStepper() : base(new swf.NumericUpDown())
        {
        }

        private swf.NumericUpDown Box => (swf.NumericUpDown)Native;

        public double MinValue
        {
            get => (double)Box.Minimum;
            set => Box.Minimum = (decimal)value;
        }

        public double MaxValue
        {
            get => (double)Box.Maximum;
            set => Box.Maximum = (decimal)value;
        }

        public double Value
        {
            get => (double)Box.Value;
            set => Box.Value = Math.Max(Box.Minimum, Math.Min(Box.Maximum, (decimal)value));
        }

        public double Increment
        {
            get => (double)Box.Increment;
            set => Box.Increment = (decimal)value;
        }

        public int DecimalPlaces
        {
            get => Box.DecimalPlaces;
            set => Box.DecimalPlaces = value;
        }
    }

    public enum Orientation
    {
        Horizontal, Vertical
    }

    /// <summary>A TrackBar; values outside Min/Max are clamped.</summary>
    public class Slider : Control
    {
        public Slider() : base(new swf.TrackBar { TickStyle = swf.TickStyle.None })
        {
            Bar.ValueChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private swf.TrackBar Bar => (swf.TrackBar)Native;

        public int MinValue
        {
            get => Bar.Minimum;
            set => Bar.Minimum = value;
        }

        public int MaxValue
        {
            get => Bar.Maximum;
            set => Bar.Maximum = value;
        }

        public int Value
        {
            get => Bar.Value;
            set => Bar.Value = Math.Max(Bar.Minimum, Math.Min(Bar.Maximum, value));
        }

        public Orientation Orientation
        {
            get => Bar.Orientation == swf.Orientation.Horizontal ? Orientation.Horizontal : Orientation.Vertical;
            set => Bar.Orientation = value == Orientation.Horizontal ? swf.Orientation.Horizontal : swf.Orientation.Vertical;
        }

        public event EventHandler<EventArgs> ValueChanged;
    }

    /// <summary>Places controls in a WinForms TableLayoutPanel that sizes itself to its content.</summary>
    internal static class Grid
    {
        internal static swf.TableLayoutPanel Create() =>
            new swf.TableLayoutPanel { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink, ColumnCount = 0, RowCount = 0 };

        // A scaled column/row shares the spare room; the control fills its cell, spacing goes right and below.
        internal static void Place(Control owner, Control control, int column, int row, bool scaleColumn, bool scaleRow, Size spacing)
        {
            var panel = (swf.TableLayoutPanel)owner.Native;
            while (panel.ColumnCount <= column)
            {
                panel.ColumnCount++;
                panel.ColumnStyles.Add(new swf.ColumnStyle(swf.SizeType.AutoSize));
            }
            while (panel.RowCount <= row)
            {
                panel.RowCount++;
                panel.RowStyles.Add(new swf.RowStyle(swf.SizeType.AutoSize));
            }
            if (scaleColumn)
                panel.ColumnStyles[column] = new swf.ColumnStyle(swf.SizeType.Percent, 100);
            if (scaleRow)
                panel.RowStyles[row] = new swf.RowStyle(swf.SizeType.Percent, 100);
            if (control == null)
                return;
            control.Native.Margin = new swf.Padding(0, 0, spacing.Width, spacing.Height);
            control.Native.Dock = swf.DockStyle.Fill;
            panel.Controls.Add(control.Native, column, row);
        }
    }

    public class TableCell
    {
        public TableCell(Control control, bool scaleWidth = false)
        {
            Control = control;
            ScaleWidth = scaleWidth;
        }

        public Control Control { get; }
        public bool ScaleWidth { get; }

        public static implicit operator TableCell(Control control) => new TableCell(control);
    }

    public class TableRow
    {
        public TableRow(params TableCell[] cells)
        {
            Cells = cells;
        }

        internal TableCell[] Cells { get; }
    }

    /// <summary>Rows of cells; a null row is a spacer that takes the spare height.</summary>
    public class TableLayout : Control
    {
        public TableLayout() : base(Grid.Create())
        {
            Rows = new AddingCollection<TableRow>(AddRow);
        }

        public Size Spacing { get; set; }
        public Collection<TableRow> Rows { get; }

        private void AddRow(TableRow row)
        {
            int r = Rows.Count - 1;
            // Spacing is read as each row is added and becomes a right and bottom margin on every
            // cell, the last one included. Eto applies it only between cells and again whenever it
            // changes. Nothing scales unless a cell asks for it or the row is null, whereas Eto
            // scales the last row and column when none is marked.
            Grid.Place(this, null, 0, r, false, row == null, Spacing);
            for (int i = 0; row != null && i < row.Cells.Length; i++)
                Grid.Place(this, row.Cells[i]?.Control, i, r, row.Cells[i]?.ScaleWidth == true, false, Spacing);
        }
    }

    public class StackLayoutItem
    {
        public StackLayoutItem(Control control, bool expand = false)
        {
            Control = control;
            Expand = expand;
        }

        public Control Control { get; }
        public bool Expand { get; }

        public static implicit operator StackLayoutItem(Control control) => new StackLayoutItem(control);
    }

    /// <summary>Items in one row (Horizontal) or one column (Vertical); expanded items take the spare room.</summary>
    public class StackLayout : Control
    {
        public StackLayout() : base(Grid.Create())
        {
            Items = new AddingCollection<StackLayoutItem>(AddItem);
        }

        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public int Spacing { get; set; }
        public Collection<StackLayoutItem> Items { get; }

        private void AddItem(StackLayoutItem item)
        {
            int i = Items.Count - 1;
            bool h = Orientation == Orientation.Horizontal;
            bool expand = item?.Expand == true;
            // Orientation and Spacing are read as each item is added, so changing them later does
            // not move existing items, unlike Eto.
            Grid.Place(this, item?.Control, h ? i : 0, h ? 0 : i, h && expand, !h && expand,
                h ? new Size(Spacing, 0) : new Size(0, Spacing));
        }
    }

    public abstract class MenuItem
    {
        internal MenuItem(swf.ToolStripItem native)
        {
            Native = native;
            // as in Rhino, the item's Click runs once the menu has closed and its own click is done
            native.Click += (s, e) =>
            {
                var closed = new swf.Timer { Interval = 1 };
                closed.Tick += (t, a) =>
                {
                    closed.Dispose();
                    Click?.Invoke(this, EventArgs.Empty);
                };
                closed.Start();
            };
        }

        internal swf.ToolStripItem Native { get; }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }

        public string ToolTip
        {
            get => Native.ToolTipText;
            set => Native.ToolTipText = value;
        }

        public event EventHandler<EventArgs> Click;
    }

    public class ButtonMenuItem : MenuItem
    {
        public ButtonMenuItem() : base(new swf.ToolStripMenuItem())
        {
        }
    }

    public class SubMenuItem : ButtonMenuItem
    {
        public SubMenuItem()
        {
            Items = new AddingCollection<MenuItem>(i => ((swf.ToolStripMenuItem)Native).DropDownItems.Add(i.Native));
        }

        public Collection<MenuItem> Items { get; }
    }

    public class SeparatorMenuItem : MenuItem
    {
        public SeparatorMenuItem() : base(new swf.ToolStripSeparator())
        {
        }
    }

    /// <summary>A ContextMenuStrip (ControlObject); Show opens it at the mouse cursor.</summary>
    public class ContextMenu
    {
        private readonly swf.ContextMenuStrip _strip = new swf.ContextMenuStrip { ShowItemToolTips = true };

        public ContextMenu()
        {
            Items = new AddingCollection<MenuItem>(i => _strip.Items.Add(i.Native));
        }

        public object ControlObject => _strip;
        public Collection<MenuItem> Items { get; }

        public void Show(Control relativeTo)
        {
            var at = swf.Cursor.Position;
            var n = relativeTo?.Native;
            if (n != null && n.Visible && n.IsHandleCreated)
                _strip.Show(n, n.PointToClient(at));
            else
                _strip.Show(at);
        }
    }
}

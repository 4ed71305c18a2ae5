// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): Rhino.UI dialogs (over the
// Windows Forms dialogs of Mono), the status bar's progress meter (on the console), mouse callbacks and the
// view's client control that hands its WinForms mouse events to them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Rhino.UI
{
    public static class Dialogs
    {
        public static bool ShowColorDialog(ref Color color)
        {
            using (var dialog = new ColorDialog { Color = color })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                color = dialog.Color;
                return true;
            }
        }
    }

    public static class RhinoEtoApp
    {
        // Rhino's main window: here the Eto window that holds the active view.
        public static Eto.Forms.Window MainWindow => RhinoDoc.ActiveDoc.Views.ActiveView.MainWindow;
    }

    public class SaveFileDialog
    {
        public string Title { get; set; } = "";
        public string Filter { get; set; } = "";
        public string FileName { get; set; } = "";

        public bool ShowSaveDialog()
        {
            using (var dialog = new System.Windows.Forms.SaveFileDialog { Title = Title, Filter = Filter.Trim('|'), FileName = FileName })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = dialog.FileName;
                return true;
            }
        }
    }

    // The progress meter of Rhino's status bar, reported on the console.
    public static class StatusBar
    {
        private static int lower, upper, position;
        private static string label;

        public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
        {
            lower = lowerLimit;
            upper = upperLimit;
            position = lowerLimit;
            StatusBar.label = label;
            Report();
            return 1;
        }

        public static int UpdateProgressMeter(int position, bool absolute)
        {
            var previous = StatusBar.position;
            StatusBar.position = absolute ? position : previous + position;
            Report();
            return previous;
        }

        public static void HideProgressMeter()
        {
            if (label != null)
                Console.WriteLine($"{label} done");
            label = null;
        }

        private static void Report() =>
            Console.WriteLine($"{label} {position - lower}/{upper - lower} ({(upper > lower ? 100 * (position - lower) / (upper - lower) : 100)}%)");
    }

    public enum MouseButton
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4
    }

    public class MouseCallbackEventArgs : System.ComponentModel.CancelEventArgs
    {
        internal MouseCallbackEventArgs(Display.RhinoView view, Point point, MouseButtons button, bool ctrl)
        {
            View = view;
            ViewportPoint = point;
            Button = button;
            CtrlKeyDown = ctrl;
        }

        public Display.RhinoView View { get; }
        public Point ViewportPoint { get; }
        public MouseButtons Button { get; }
        public bool CtrlKeyDown { get; }

        public MouseButton MouseButton => Button == MouseButtons.Left ? MouseButton.Left
            : Button == MouseButtons.Right ? MouseButton.Right : Button == MouseButtons.Middle ? MouseButton.Middle : MouseButton.None;
    }

    // Enabled callbacks get the view's mouse events, in the order they were enabled.
    public abstract class MouseCallback
    {
        internal enum Kind { Enter, Move, Down, Up, DoubleClick }

        private static readonly List<MouseCallback> enabled = new List<MouseCallback>();

        public bool Enabled
        {
            get
            {
                lock (enabled)
                    return enabled.Contains(this);
            }
            set
            {
                lock (enabled)
                {
                    if (!value)
                        enabled.Remove(this);
                    else if (!enabled.Contains(this))
                        enabled.Add(this);
                }
            }
        }

        protected virtual void OnMouseEnter(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseMove(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseDown(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseUp(MouseCallbackEventArgs e) { }
        protected virtual void OnMouseDoubleClick(MouseCallbackEventArgs e) { }

        // Every enabled callback sees the event; true when one of them cancelled it. Failures are reported on
        // the command line, like Rhino does.
        internal static bool Raise(Kind kind, MouseCallbackEventArgs e)
        {
            MouseCallback[] callbacks;
            lock (enabled)
                callbacks = enabled.ToArray();
            foreach (var c in callbacks)
            {
                try
                {
                    if (kind == Kind.Enter)
                        c.OnMouseEnter(e);
                    else if (kind == Kind.Move)
                        c.OnMouseMove(e);
                    else if (kind == Kind.Down)
                        c.OnMouseDown(e);
                    else if (kind == Kind.Up)
                        c.OnMouseUp(e);
                    else
                        c.OnMouseDoubleClick(e);
                }
                catch (Exception ex)
                {
                    RhinoApp.WriteLine($"Mouse callback {c.GetType().Name}: {ex}");
                }
            }
            return e.Cancel;
        }
    }
}

namespace Rhino.UI.Controls
{
    // The client area of a view: paints the view's bitmap and hands its mouse events to the enabled mouse
    // callbacks; the control's own handling (its events, which GetPoint listens to) only runs when no
    // callback cancelled.
    public class ViewportControl : Control
    {
        private readonly Display.RhinoView view;
        private Keys modifiers;
        private Point last;

        internal ViewportControl(Display.RhinoView view)
        {
            this.view = view;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.Selectable, true);
        }

        protected override void OnPaint(PaintEventArgs e) => view.Paint(e.Graphics);

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (IsHandleCreated)
                view.Redraw();
        }

        // Ctrl counts when the keyboard holds it or the last key event of this control carried it.
        protected override void OnKeyDown(KeyEventArgs e)
        {
            modifiers = e.Modifiers;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            modifiers = e.Modifiers;
            base.OnKeyUp(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            if (!Raise(UI.MouseCallback.Kind.Enter, last, MouseButtons.None))
                base.OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!Raise(UI.MouseCallback.Kind.Move, e.Location, e.Button))
                base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (CanFocus)
                Focus();
            if (!Raise(UI.MouseCallback.Kind.Down, e.Location, e.Button))
                base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!Raise(UI.MouseCallback.Kind.Up, e.Location, e.Button))
                base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (!Raise(UI.MouseCallback.Kind.DoubleClick, e.Location, e.Button))
                base.OnMouseDoubleClick(e);
        }

        private bool Raise(UI.MouseCallback.Kind kind, Point point, MouseButtons button)
        {
            last = point;
            var ctrl = ((ModifierKeys | modifiers) & Keys.Control) != 0;
            return UI.MouseCallback.Raise(kind, new UI.MouseCallbackEventArgs(view, point, button, ctrl));
        }
    }
}

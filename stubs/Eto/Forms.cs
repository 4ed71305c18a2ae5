// Stand-in for Eto.Forms (Rhino's UI toolkit, not served by any registry here): the application object,
// styles, the control base, windows (Form, Dialog<T>), screens, timers and the file dialog, each over Mono's
// Windows Forms; ControlObject is the native WinForms object.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Drawing;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto
{
    /// <summary>Named styles: handlers run on a control when its Style is set to their name.</summary>
    public static class Style
    {
        private static readonly List<(string Name, Type Type, Action<object> Handler)> Handlers =
            new List<(string, Type, Action<object>)>();

        public static void Add<T>(string style, Action<T> handler) where T : Forms.Control =>
            Handlers.Add((style, typeof(T), c => handler((T)c)));

        internal static void Apply(Forms.Control control)
        {
            foreach (var h in Handlers.ToList())
            {
                if (h.Name == control.Style && h.Type.IsInstanceOfType(control))
                    h.Handler(control);
            }
        }
    }
}

namespace Eto.Forms
{
    /// <summary>
    /// The application: AsyncInvoke posts to the thread that created it (through a WinForms control whose
    /// handle lives on that thread), so create it, or first touch Instance, on the UI thread.
    /// </summary>
    public class Application
    {
        private static Application _instance;
        private readonly swf.Control _marshal = new swf.Control();

        public Application()
        {
            _ = _marshal.Handle;
            _instance = this;
        }

        /// <summary>
        /// Unlike Eto, where Instance stays null until an Application has been made, reading
        /// Instance here makes one when none exists, on whichever thread reads it, and later calls
        /// to AsyncInvoke post to that thread.
        /// </summary>
        public static Application Instance => _instance ?? new Application();

        public void AsyncInvoke(Action action) => _marshal.BeginInvoke(action);
    }

    /// <summary>A WinForms timer; Interval in seconds.</summary>
    public class UITimer
    {
        private readonly swf.Timer _timer = new swf.Timer();

        public UITimer()
        {
            _timer.Tick += (s, e) => Elapsed?.Invoke(this, EventArgs.Empty);
        }

        public double Interval
        {
            get => _timer.Interval / 1000.0;
            set => _timer.Interval = Math.Max(1, (int)(value * 1000));
        }

        public event EventHandler<EventArgs> Elapsed;

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();
    }

    public class Control
    {
        private string _style;
        private Color _background;

        internal Control(swf.Control native)
        {
            Native = native;
            native.SizeChanged += (s, e) => SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        internal swf.Control Native { get; }

        public object ControlObject => Native;

        public string Style
        {
            get => _style;
            set
            {
                _style = value;
                Eto.Style.Apply(this);
            }
        }

        public Size Size
        {
            get => new Size(Native.Width, Native.Height);
            set => Native.Size = new sd.Size(value.Width, value.Height);
        }

        public int Width => Native.Width;
        public int Height => Native.Height;

        public bool Visible
        {
            get => Native.Visible;
            set => Native.Visible = value;
        }

        public bool IsDisposed => Native.IsDisposed;

        /// <summary>Top-level WinForms windows cannot be see-through: they show their colour laid over what stands
        /// behind them in Rhino, the view's background.</summary>
        public Color BackgroundColor
        {
            get => _background;
            set
            {
                _background = value;
                var c = value.ToSD();
                Native.BackColor = Native is swf.Form ? Over(c, Behind) : c;
            }
        }

        // read by name: RhinoCommon builds on Eto, not the other way round
        private static sd.Color Behind => (sd.Color?)Type.GetType("Rhino.ApplicationSettings.AppearanceSettings, RhinoCommon")
            ?.GetProperty("ViewportBackgroundColor").GetValue(null) ?? sd.Color.Black;

        private static sd.Color Over(sd.Color c, sd.Color b)
        {
            int Mix(int front, int back) => (front * c.A + back * (255 - c.A)) / 255;
            return sd.Color.FromArgb(Mix(c.R, b.R), Mix(c.G, b.G), Mix(c.B, b.B));
        }

        public event EventHandler<EventArgs> SizeChanged;

        public void Invalidate() => Native.Invalidate();
    }

    public enum WindowStyle
    {
        Default, None
    }

    internal sealed class NativeForm : swf.Form
    {
        internal bool ShowActivated = true;

        protected override bool ShowWithoutActivation => !ShowActivated;
    }

    public abstract class Window : Control
    {
        private Control _content;
        private WindowStyle _windowStyle;
        private bool _resizable = true;
        private Padding _padding;

        internal Window() : base(new NativeForm())
        {
            WinForm.FormClosed += (s, e) => Closed?.Invoke(this, EventArgs.Empty);
            WinForm.LocationChanged += (s, e) => LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        internal NativeForm WinForm => (NativeForm)Native;

        public string Title
        {
            get => WinForm.Text;
            set => WinForm.Text = value;
        }

        public Point Location
        {
            get => new Point(WinForm.Left, WinForm.Top);
            set => WinForm.Location = new sd.Point(value.X, value.Y);
        }

        public bool Topmost
        {
            get => WinForm.TopMost;
            set => WinForm.TopMost = value;
        }

        public bool ShowInTaskbar
        {
            get => WinForm.ShowInTaskbar;
            set => WinForm.ShowInTaskbar = value;
        }

        public WindowStyle WindowStyle
        {
            get => _windowStyle;
            set
            {
                _windowStyle = value;
                UpdateBorder();
            }
        }

        public bool Resizable
        {
            get => _resizable;
            set
            {
                _resizable = value;
                WinForm.MaximizeBox = value;
                UpdateBorder();
            }
        }

        /// <summary>True: the window grows and shrinks with its content.</summary>
        public bool AutoSize
        {
            get => WinForm.AutoSize;
            set
            {
                WinForm.AutoSize = value;
                WinForm.AutoSizeMode = swf.AutoSizeMode.GrowAndShrink;
            }
        }

        /// <summary>
        /// Only stored in this stub, whereas Eto lets the user drag the window by its background
        /// when this is true, so a window with WindowStyle.None cannot be moved by the mouse here.
        /// </summary>
        public bool MovableByWindowBackground { get; set; }

        public Padding Padding
        {
            get => _padding;
            set
            {
                _padding = value;
                WinForm.Padding = new swf.Padding(value.Left, value.Top, value.Right, value.Bottom);
            }
        }

        public Size MinimumSize
        {
            get => new Size(WinForm.MinimumSize.Width, WinForm.MinimumSize.Height);
            set => WinForm.MinimumSize = new sd.Size(value.Width, value.Height);
        }

        /// <summary>Fills the client area; a window not shown yet first takes the content's size.</summary>
        public Control Content
        {
            get => _content;
            set
            {
                if (_content != null)
                    WinForm.Controls.Remove(_content.Native);
                _content = value;
                if (value == null)
                    return;
                if (!WinForm.Visible)
                {
                    var p = WinForm.Padding;
                    WinForm.ClientSize = new sd.Size(value.Width + p.Horizontal, value.Height + p.Vertical);
                }
                value.Native.Dock = swf.DockStyle.Fill;
                WinForm.Controls.Add(value.Native);
            }
        }

        public event EventHandler<EventArgs> Closed;
        public event EventHandler<EventArgs> LocationChanged;

        public void Close() => WinForm.Close();

        private void UpdateBorder()
        {
            WinForm.FormBorderStyle = _windowStyle == WindowStyle.None ? swf.FormBorderStyle.None
                : _resizable ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog;
        }
    }

    /// <summary>A modeless window; Location is honoured from the start.</summary>
    public class Form : Window
    {
        public Form()
        {
            WinForm.StartPosition = swf.FormStartPosition.Manual;
        }

        public bool ShowActivated
        {
            get => WinForm.ShowActivated;
            set => WinForm.ShowActivated = value;
        }

        public void Show() => WinForm.Show();
    }

    /// <summary>A modal window sized to its content; ShowModal returns Result.</summary>
    public class Dialog<T> : Window
    {
        private Button _defaultButton;
        private Button _abortButton;

        public Dialog()
        {
            WinForm.StartPosition = swf.FormStartPosition.CenterParent;
            WinForm.MinimizeBox = false;
            WinForm.ShowInTaskbar = false;
            AutoSize = true;
            WinForm.Shown += (s, e) => KeepOnScreen();
        }

        public T Result { get; set; }

        public Button DefaultButton
        {
            get => _defaultButton;
            set
            {
                _defaultButton = value;
                WinForm.AcceptButton = (swf.IButtonControl)value?.Native;
            }
        }

        public Button AbortButton
        {
            get => _abortButton;
            set
            {
                _abortButton = value;
                WinForm.CancelButton = (swf.IButtonControl)value?.Native;
            }
        }

        public T ShowModal(Control owner)
        {
            WinForm.ShowDialog(owner?.Native.FindForm());
            return Result;
        }

        // Centred on a window near the screen's edge, the dialog would reach past it.
        private void KeepOnScreen()
        {
            var f = WinForm;
            var area = swf.Screen.FromControl(f).WorkingArea;
            f.Location = new sd.Point(Math.Max(area.Left, Math.Min(f.Left, area.Right - f.Width)),
                Math.Max(area.Top, Math.Min(f.Top, area.Bottom - f.Height)));
        }
    }

    public class Screen
    {
        private readonly swf.Screen _screen;

        private Screen(swf.Screen screen)
        {
            _screen = screen;
        }

        public static Screen PrimaryScreen => new Screen(swf.Screen.PrimaryScreen);

        public RectangleF WorkingArea => RectangleF.From(_screen.WorkingArea);

        public static Screen FromRectangle(RectangleF rect) => new Screen(swf.Screen.FromRectangle(
            new sd.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height)));
    }

    public enum DialogResult
    {
        None, Ok, Cancel
    }

    public class FileFilter
    {
        public FileFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }

        public string Name { get; }
        public string[] Extensions { get; }
    }

    /// <summary>WinForms' save dialog; FileName holds the chosen path after Ok.</summary>
    public class SaveFileDialog
    {
        public string Title { get; set; }
        public string FileName { get; set; }
        public Collection<FileFilter> Filters { get; } = new Collection<FileFilter>();

        public DialogResult ShowDialog(Control parent)
        {
            var filter = string.Join("|", Filters.Select(f =>
                f.Name + "|" + string.Join(";", f.Extensions.Select(x => "*" + x))));
            using (var dialog = new swf.SaveFileDialog { Title = Title, FileName = FileName, Filter = filter })
            {
                if (dialog.ShowDialog(parent?.Native.FindForm()) != swf.DialogResult.OK)
                    return DialogResult.Cancel;
                FileName = dialog.FileName;
                return DialogResult.Ok;
            }
        }
    }
}

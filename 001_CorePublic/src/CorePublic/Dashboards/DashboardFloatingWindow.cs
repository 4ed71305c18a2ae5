/*
 * Shows a tree of dashboard items in a borderless, topmost, see-through floating window whose
 * whole surface is one custom-drawn canvas. ComputeWindowSize and UpdateScales turn the scaled
 * properties into a column count and a window size. OnPaint then walks the visible tree and wraps
 * rows into further columns, and the hit-test methods repeat that same walk to map the cursor back
 * to an item, a segment of a partitioned bar, a target pin or a pin glyph. The mouse handlers use
 * those results to move or resize the window, toggle children or pins, open settings, export or a
 * context menu, push hover highlights to the owning Dashboard and show a separate tooltip window.
 * A quarter-second timer hides the window while another process owns the foreground window and
 * shows it again when the host returns.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Geometry;
using Point = Eto.Drawing.Point;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace RENLAVIA.CorePublic.Dashboards
{
    /// <summary>
    /// Dynamic, self-sizing floating window for displaying a dashboard.
    /// Supports:
    ///  - dashboard items and nested items (indent per depth)
    ///  - targets (drawing of the bar and circles in the bar where the target value is, red if target not met, green if it is)
    ///  - text/value display
    ///  - tooltip display for full description
    ///  - Toggle to only show children if they exist and hide if that is clicked twice
    ///  - ctrl-scroll to zoom
    ///  - drag
    ///  - close/settings/export buttons
    ///  - year partitioned items (multi-colored bars for time periods)
    ///  - height changed by dragging a new gizmo at the bottom of the control
    /// </summary>
    public class DashboardFloatingWindow : Form
    {
        /// <summary>
        /// The top-level items. SetItems replaces the whole list, and null entries are skipped
        /// wherever the list is walked.
        /// </summary>
        private List<DashboardItem> _items;
        /// <summary>
        /// Display properties read on every layout and paint. Ctrl-wheel zoom writes Scale here,
        /// and the same instance is handed to the settings dialog and the PDF exporter.
        /// </summary>
        private DashboardProperties _props;
        /// <summary>
        /// The single drawing surface that fills the form. Its size is set together with the form
        /// size, and all mouse coordinates below are in its space.
        /// </summary>
        private readonly Drawable _canvas;

        /// <summary>
        /// Receives hover highlight, selected item and hover-line anchor updates, and supplies the
        /// context-menu owner. Each use checks it for null first.
        /// </summary>
        public Dashboard OwnerDashboard { get; set; }
        /// <summary>
        /// Invoked, when set, after changes that affect what viewports show: pin toggles, expanding
        /// or collapsing children, and hover highlight changes.
        /// </summary>
        public System.Action RedrawViewports { get; set; }
        /// <summary>
        /// Called with the hovered item while both Ctrl and Shift are held during a mouse move.
        /// </summary>
        public System.Action<DashboardItem> OnCtrlShiftHover { get; set; }

        //  visual sizing (scaled by _props.Scale).
        private int _lineHeight;
        private int _fontSize;
        private int _widthPerColumn;
        private int _padding;
        /// <summary>
        /// Inset of the coloured value bar inside its background box. UpdateScales caps it so the
        /// inner bar keeps at least three scaled pixels of height.
        /// </summary>
        private int _frame;
        private int _textVerticalOffset;
        private int _horizontalOffset;
        /// <summary>
        /// Total drawn width: columns, column spacing, the pin column and both margins. Only
        /// ComputeWindowSize sets it, and the header buttons, panel fill and hit areas read it.
        /// </summary>
        private int _contentWidth;

        // interaction
        private bool _dragging = false;
        /// <summary>
        /// Canvas-space point where the header drag began. The canvas moves with the window, so
        /// moving the window by the cursor's offset from this point keeps the grab point under the
        /// cursor.
        /// </summary>
        private PointF _dragStart;
        private const int GRIP_SIZE = 14;
        private const int CLOSE_SIZE = 14;
        private const int WINDOW_MARGIN = 10;
        private const int CLOSE_HORIZONTAL_INSET = 10;
        private const int TOOLTIP_OFFSET = 8;
        /// <summary>
        /// Height of the top strip that holds the grip, settings, export and close controls. Rows
        /// start below it, and also below the logo strip when one is shown.
        /// </summary>
        private const int HEADER_HEIGHT = 18;

        // height gizmo
        private bool _heightDragging = false;
        private PointF _heightDragStart;
        /// <summary>
        /// Canvas height captured when a height drag starts. The new available height is this value
        /// plus the vertical cursor offset.
        /// </summary>
        private int _heightDragStartValue;
        private const int HEIGHT_GIZMO_WIDTH = 40;
        /// <summary>
        /// Height reserved at the bottom for the resize gizmo. It is added to the window height and
        /// subtracted from each column's usable height.
        /// </summary>
        private const int HEIGHT_GIZMO_HEIGHT = 8;
        /// <summary>
        /// Chooses between the full panel alpha and the inactive alpha in OnPaint. Set on mouse
        /// enter and cleared on mouse leave.
        /// </summary>
        private bool _isMouseOver = false;
        /// <summary>
        /// Extra vertical space under the header when a logo is shown: 24 scaled pixels truncated,
        /// e.g. 36 at scale 1.5, and zero when LogoMode is None. Layout, painting and every hit
        /// test add it, which keeps them aligned.
        /// </summary>
        private float LogoStripHeight => LogoMode != Dashboard.LogoDisplay.None ? (int)(24 * _props.Scale) : 0;
        public Dashboard.LogoDisplay LogoMode { get; set; } = Dashboard.LogoDisplay.None;

        //  Row Y position per drawn item, used for the hover line anchor
        private readonly Dictionary<DashboardItem, float> _itemBarY =
            new Dictionary<DashboardItem, float>();

        /// <summary>
        /// Row or partition segment currently under the cursor. It drives the brightened bar and
        /// the item tooltip.
        /// </summary>
        private DashboardItem _highlightedItem;
        /// <summary>
        /// The hovered item's parent, or the item itself at top level. It is forwarded to the owner
        /// dashboard as its selection.
        /// </summary>
        private DashboardItem _selectedItem;

        /// <summary>
        /// Panel colours and inactive alpha. UpdateWindowSettings replaces this, and it is passed
        /// to the settings dialog.
        /// </summary>
        private DashboardWindowSettings _winSettings = new DashboardWindowSettings();

        // bar icons
        private const int ICON_SIZE = 12;
        private const float CORNER_RADIUS = 2f;       // per-item tag rounding
        private const float PANEL_CORNER_RADIUS = 8f; // outer window rounding

        // Multi-column support
        private int _columnSpacing = 15;
        /// <summary>
        /// Height budget for the window. ComputeWindowSize never exceeds it and splits rows into
        /// more columns when the content is taller. The height gizmo and the public property change
        /// it.
        /// </summary>
        private int _availableHeight = 600;
        public int AvailableHeight { get => _availableHeight; set => _availableHeight = value; }
        /// <summary>
        /// Column count from the last ComputeWindowSize. The draw and hit-test walks never wrap
        /// past the last column, so any overflow continues downward there.
        /// </summary>
        private int _columnCount = 1;

        /// <summary>
        /// Canvas-space rectangle of the last row or segment hit, set as a side effect of
        /// HitTestRecursive. The item tooltip is placed to its right.
        /// </summary>
        private RectangleF _highlightedBarRect;
        /// <summary>
        /// Which header or bottom control the cursor is over. A change triggers a repaint and a
        /// button tooltip.
        /// </summary>
        private ButtonHoverState _hoveredButton = ButtonHoverState.None;
        /// <summary>
        /// Row whose pin glyph is under the cursor, set during mouse move.
        /// </summary>
        private DashboardItem _hoveredPinGlyph = null;
        private DashboardItem _hoveredPinGlyphItem = null; // item the glyph belongs to
        private const int PIN_GLYPH_SIZE = 8;  // diameter of the toggle dot
        private const int PIN_GLYPH_SPACER = 3;  // gap between label and dot

        /// <summary>
        /// Hover zones tested in OnCanvasMouseMove. None means the cursor is over rows or empty
        /// space.
        /// </summary>
        private enum ButtonHoverState
        {
            None,
            Drag,
            Settings,
            Export,
            Close,
            HeightGizmo
        }

        // secondary tooltip window to show partitioned durations
        private Form _tooltipWindow;
        private Drawable _tooltipCanvas;
        /// <summary>
        /// Text shared by the three tooltip builders. OnTooltipPaint draws whatever was stored here
        /// last.
        /// </summary>
        private string _tooltipHeader;
        private string _tooltipBody;

        /// <summary>
        /// Target pin under the cursor and the item it was found on. Both are compared when
        /// DrawItem decides whether to outline a pin.
        /// </summary>
        private DashboardTarget _highlightedTarget = null;
        private DashboardItem _highlightedTargetItem = null;

        // to avoid resizing dashboard when changing compute screens we store the current screen working area
        // and compare it to the future one to figure out when computer screens are changed
        // so we can refresh dialog and adjust size if we didn't specify the Y size.
        private RectangleF _previousScreenWorkingArea;

        // ---------- focus / hide-when-not-focused ----------

        private readonly UITimer _focusTimer;
        /// <summary>
        /// Process id of the host, compared on each focus timer tick with the process that owns the
        /// foreground window.
        /// </summary>
        private readonly int _hostProcessId;
        /// <summary>
        /// Set only when the focus timer hid the window. The timer therefore reshows only a window
        /// it hid itself and leaves other hidden states alone.
        /// </summary>
        private bool _hiddenByFocusLoss;

        /// <summary>
        /// Win32 imports the focus timer uses to find which process owns the active top-level
        /// window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// A null items list becomes an empty one, and null props a default set. The form is made
        /// borderless, topmost and non-resizable with a transparent style, the canvas is sized from
        /// the current properties, the events are wired, and the focus timer starts polling at
        /// once.
        /// </summary>
        public DashboardFloatingWindow(List<DashboardItem> items, DashboardProperties props = null)
        {
            _items = items ?? new List<DashboardItem>();
            _props = props ?? new DashboardProperties();

            Title = "Dashboard";
            WindowStyle = WindowStyle.None;
            Topmost = true;
            ShowInTaskbar = false;
            AutoSize = false;
            Resizable = false;
            MovableByWindowBackground = false;
            // Registration happens in the first constructor only. Every instance then sets the
            // same style name.
            if (!_transparentStyleAdded)
                Eto.Style.Add<Form>(TRANSPARENT_WINDOW_STYLE, ApplyTransparentWindowStyle);
            _transparentStyleAdded = true;
            Style = TRANSPARENT_WINDOW_STYLE;
            BackgroundColor = Color.FromArgb(0, 0, 0, 0);

            // Computing the size here also fills the scaled fields and _columnCount before the
            // first paint.
            _canvas = new Drawable
            {
                Size = ComputeWindowSize(),
            };

            _canvas.Paint += OnPaint;
            _canvas.MouseDown += OnCanvasMouseDown;
            _canvas.MouseDoubleClick += OnCanvasMouseDoubleClick;
            _canvas.MouseMove += OnCanvasMouseMove;
            _canvas.MouseUp += OnCanvasMouseUp;
            _canvas.MouseWheel += OnCanvasMouseWheel;
            _canvas.MouseLeave += OnCanvasMouseLeave;
            _canvas.MouseEnter += (s, ev) => { _isMouseOver = true; _canvas.Invalidate(); };

            Content = _canvas;

            Size = _canvas.Size;
            // Initial placement is fixed. The user then moves the window with the header drag.
            Location = new Point(100, 100);

            // Applied directly as well as through the style, so the native window gets the
            // transparency settings right after construction.
            TryApplyNativeTransparency(this);

            // ---- focus / hide-when-not-focused timer ----
            _hostProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // Polls every 0.25 seconds, so a hide or show can lag a change of foreground window by
            // up to a quarter second.
            _focusTimer = new UITimer { Interval = 0.25 };
            _focusTimer.Elapsed += OnFocusTimerTick;
            _focusTimer.Start();
            // Captured after Size and Location are set, so the first LocationChanged compares
            // against the screen the window starts on.
            _previousScreenWorkingArea = GetCurrentScreenWorkingArea();
            LocationChanged += OnLocationChanged;

            // Cleanup timer when closed
            Closed += (s, ev) =>
            {
                // Stops the timer so no later tick toggles visibility on the closed form.
                _focusTimer.Stop();

                HideTooltipWindow();
                // The tooltip form is a separate topmost window, so it is closed explicitly along
                // with this one.
                _tooltipWindow?.Close();
                LocationChanged -= OnLocationChanged;
            };
        }

        /// <summary>
        /// Style handler registered under TRANSPARENT_WINDOW_STYLE. Eto runs it for forms that are
        /// given that style.
        /// </summary>
        private static void ApplyTransparentWindowStyle(Form control)
        {
            control.BackgroundColor = Color.FromArgb(0, 0, 0, 0);
            TryApplyNativeTransparency(control);
        }

        /// <summary>
        /// Works by reflection on the platform control, so no platform-specific type is referenced.
        /// It first sets AllowsTransparency if such a writable property exists, then tries to zero
        /// the opacity of a Background brush. Only if that fails does it replace a BackgroundColor
        /// with a fully transparent colour. The helpers swallow every failure.
        /// </summary>
        private static void TryApplyNativeTransparency(Eto.Forms.Control control)
        {
            if (control?.ControlObject == null)
            {
                return;
            }

            object native = control.ControlObject;

            TrySetProperty(native, "AllowsTransparency", true);
            if (TrySetBrushOpacity(native, "Background", 0))
            {
                return;
            }

            TrySetTransparentBackgroundColor(native, "BackgroundColor");
        }

        /// <summary>
        /// Reads the named brush property and clones the brush through a public parameterless
        /// Clone, or uses the brush itself when there is none. It then converts the opacity to the
        /// Opacity property's type, sets it and writes the brush back. Returns false when the
        /// property, the brush or a writable Opacity is missing, or when anything throws.
        /// </summary>
        private static bool TrySetBrushOpacity(object target, string propertyName, double opacity)
        {
            try
            {
                PropertyInfo property = target.GetType().GetProperty(
                    propertyName,
                    BindingFlags.Instance | BindingFlags.Public);
                if (property == null || !property.CanRead || !property.CanWrite)
                {
                    return false;
                }

                object brush = property.GetValue(target);
                if (brush == null)
                {
                    return false;
                }

                // The null-conditional call and ?? fall back to the original brush when no Clone
                // method exists or Clone returns null.
                object clonedBrush = brush.GetType().GetMethod(
                    "Clone",
                    BindingFlags.Instance | BindingFlags.Public,
                    null,
                    Type.EmptyTypes,
                    null)?.Invoke(brush, null) ?? brush;

                PropertyInfo opacityProperty = clonedBrush.GetType().GetProperty(
                    "Opacity",
                    BindingFlags.Instance | BindingFlags.Public);
                if (opacityProperty == null || !opacityProperty.CanWrite)
                {
                    return false;
                }

                // Convert.ChangeType lets the double opacity fit an Opacity property declared with
                // another numeric type, such as float.
                object opacityValue = Convert.ChangeType(opacity, opacityProperty.PropertyType);
                opacityProperty.SetValue(clonedBrush, opacityValue);
                property.SetValue(target, clonedBrush);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks for an instance FromRgba(int, int, int, int) on the current colour's type, invokes
        /// it on that colour with all four components set to 0, and assigns the result. Returns
        /// false if the property or method is missing, the current colour is null, or anything
        /// throws.
        /// </summary>
        private static bool TrySetTransparentBackgroundColor(object target, string propertyName)
        {
            try
            {
                PropertyInfo property = target.GetType().GetProperty(
                    propertyName,
                    BindingFlags.Instance | BindingFlags.Public);
                if (property == null || !property.CanRead || !property.CanWrite)
                {
                    return false;
                }

                object currentColor = property.GetValue(target);
                if (currentColor == null)
                {
                    return false;
                }

                MethodInfo fromRgbaMethod = currentColor.GetType().GetMethod(
                    "FromRgba",
                    BindingFlags.Instance | BindingFlags.Public,
                    null,
                    new[] { typeof(int), typeof(int), typeof(int), typeof(int) },
                    null);
                if (fromRgbaMethod == null)
                {
                    return false;
                }

                object fullyTransparent = fromRgbaMethod.Invoke(currentColor, new object[] { 0, 0, 0, 0 });
                property.SetValue(target, fullyTransparent);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Generic setter: converts the value to the property's type and assigns it, passing null
        /// through unconverted. A missing or read-only property, or a failed conversion, returns
        /// false.
        /// </summary>
        private static bool TrySetProperty(object target, string propertyName, object value)
        {
            try
            {
                PropertyInfo property = target.GetType().GetProperty(
                    propertyName,
                    BindingFlags.Instance | BindingFlags.Public);
                if (property == null || !property.CanWrite)
                {
                    return false;
                }

                object converted = value == null ? null : Convert.ChangeType(value, property.PropertyType);
                property.SetValue(target, converted);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Style key under which ApplyTransparentWindowStyle is registered and then applied to each
        /// dashboard form.
        /// </summary>
        private const string TRANSPARENT_WINDOW_STYLE = "DashboardFloatingWindow.TransparentWindow";
        /// <summary>
        /// Process-wide flag so the style handler is added to Eto's style table only once.
        /// </summary>
        private static bool _transparentStyleAdded;

        /// <summary>
        /// Recomputes layout and size from the current items, properties and available height,
        /// resizes canvas and form to match, and schedules a repaint. Every change that affects
        /// layout goes through here.
        /// </summary>
        public void RefreshDashboard()
        {
            var size = ComputeWindowSize();
            _canvas.Size = size;
            Size = size;
            _canvas.Invalidate();
        }

        /// <summary>
        /// Copies the incoming sequence into a new list, so later changes to the caller's
        /// collection show only after another SetItems call. Null clears the dashboard.
        /// </summary>
        public void SetItems(IEnumerable<DashboardItem> items)
        {
            _items = items == null ? new List<DashboardItem>() :
                                     new List<DashboardItem>(items);
            RefreshDashboard();
        }

        public void SetProperties(DashboardProperties properties)
        {
            // Unlike the constructor, this rejects a null properties object with
            // ArgumentNullException.
            _props = properties ?? throw new ArgumentNullException(nameof(properties));
            RefreshDashboard();
        }

        /// <summary>
        /// Working area of the screen that Screen.FromRectangle picks for the window's rectangle.
        /// Returns RectangleF.Empty when no screen is found or the lookup throws.
        /// </summary>
        private RectangleF GetCurrentScreenWorkingArea()
        {
            try
            {
                var screen = Screen.FromRectangle(new Rectangle(Location, Size));
                if (screen != null)
                {
                    return screen.WorkingArea;
                }
            }
            catch
            {
                // fallback silently: do nothing
            }
            return RectangleF.Empty;
        }

        /// <summary>
        /// Each move compares the current working area with the stored one. An unchanged area does
        /// nothing. A different one, from another monitor or from a failed lookup that now returns
        /// Empty, is stored and triggers RefreshDashboard.
        /// </summary>
        private void OnLocationChanged(object sender, EventArgs e)
        {
            // check potential change to screens
            var currentWorkingArea = GetCurrentScreenWorkingArea();
            if (currentWorkingArea != _previousScreenWorkingArea)
            {
                // update
                _previousScreenWorkingArea = currentWorkingArea;
                RefreshDashboard();
            }
        }

        // ----- Sizing / layout -----
        private Size ComputeWindowSize()
        {
            // Scaled metrics must be current before the height estimate, because
            // EstimateTotalHeight reads _lineHeight and _padding.
            UpdateScales();

            int logoHeight = (int)LogoStripHeight;

            int totalHeight = HEADER_HEIGHT + logoHeight + EstimateTotalHeight(_items, 0);

            // Vertical space one column can use. With an available height of 600 and no logo it is
            // 600 - 18 - 0 - 8 = 574. The floor of 100 keeps the column count finite when the
            // available height is very small.
            int usableHeight = Math.Max(100, _availableHeight - HEADER_HEIGHT - logoHeight - HEIGHT_GIZMO_HEIGHT);

            // Columns needed for the content to fit the usable height. A total of 1200 with 574
            // usable gives ceil(2.09) = 3 columns, and there is always at least one column, even
            // with no items.
            _columnCount = Math.Max(1, (int)Math.Ceiling((double)totalHeight / usableHeight));

            // Extra width for the pin glyph column: 8 + 3 * 3 = 17 pixels when pins are shown. The
            // glyph itself sits 3 pixels right of a bar.
            int pinColumnPx = _props.ShowPinObjects ? PIN_GLYPH_SIZE + PIN_GLYPH_SPACER * 3 : 0;
            // Example at width 300 and spacing 15: three columns give 3 * 300 + 2 * 15 = 930, plus
            // 17 for pins and 20 for the margins, making 967.
            _contentWidth = _columnCount * _widthPerColumn + (_columnCount - 1) * _columnSpacing;
            _contentWidth += pinColumnPx + WINDOW_MARGIN * 2;
            int width = _contentWidth;

            // Height is the content plus margins and gizmo, capped at the available height and
            // floored at 60. Content of 1200 with 600 available gives 600.
            int height = Math.Min(totalHeight + WINDOW_MARGIN * 2 + HEIGHT_GIZMO_HEIGHT, _availableHeight);
            height = Math.Max(height, 60);

            return new Size(width, height);
        }

        /// <summary>
        /// Adds one line plus padding for each non-null item and recurses only into expanded
        /// children. It adds the scaled after-nested padding once per expanded group with children,
        /// matching how DrawItemMultiColumn advances y.
        /// </summary>
        private int EstimateTotalHeight(List<DashboardItem> items, int depth)
        {
            int h = 0;
            foreach (var item in items)
            {
                if (item == null) continue;
                h += _lineHeight + _padding;
                if (item.ShowChildren && item.Children.Count > 0)
                {
                    h += EstimateTotalHeight(item.Children, depth + 1);
                    h += (int)(_padding * _props.ExtraPaddingAfterNested);
                }
            }
            return h;
        }

        /// <summary>
        /// Recomputes every scaled metric from _props.Scale. It runs before any layout, paint or
        /// hit test, because zoom or the settings dialog can change Scale. Values are truncated to
        /// ints, e.g. LineHeight 22 at scale 1.1 gives 24.
        /// </summary>
        private void UpdateScales()
        {
            double s = _props.Scale;
            _lineHeight = (int)(_props.LineHeight * s);
            _fontSize = (int)(_props.FontSize * s);
            _widthPerColumn = (int)(_props.Width * s);
            _padding = (int)(_props.Padding * s);
            // Frame is taken unscaled and then capped so the inner bar keeps at least 3 scaled
            // pixels: LineHeight 20 at scale 1 allows (20 - 3) / 2 = 8.5, truncated to 8.
            _frame = Math.Min(_props.Frame, (int)((_lineHeight - 3 * s) / 2));
            _textVerticalOffset = (int)(_props.TextVerticalOffset * s);
            // The per-depth indent is used as given, not multiplied by Scale.
            _horizontalOffset = _props.HorizontalOffset;
            _columnSpacing = (int)(15 * s);
        }

        // ----- Paint -----
        private void OnPaint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            // Paint order is: clear, panel, header controls, optional logo, then rows. Later
            // layers therefore sit on top of earlier ones.
            UpdateScales();

            int contentWidth = _contentWidth;
            int height = _canvas.Height;


            // Clear whole canvas to fully transparent so Form background shows through
            g.FillRectangle(Color.FromArgb(0, 0, 0, 0), 0, 0, _canvas.Width, _canvas.Height);

            // additional gripper area at 4 corners
            g.FillRectangle(Color.FromArgb(0, 0, 0, 1), new RectangleF(0, 0, contentWidth, HEADER_HEIGHT));               // top
            g.FillRectangle(Color.FromArgb(0, 0, 0, 1), new RectangleF(0, height - HEIGHT_GIZMO_HEIGHT, contentWidth, HEIGHT_GIZMO_HEIGHT));  // bottom

            // Rounded panel background
            int alpha = _isMouseOver
                ? _winSettings.PanelBackgroundColor.A                // full alpha on hover
                : _winSettings.PanelInactiveAlpha;                         // reduced - out of sight

            // The panel keeps its configured RGB and swaps only the alpha, so hovering raises it
            // to its full configured alpha.
            Color fill = Color.FromArgb(
                _winSettings.PanelBackgroundColor.R,
                _winSettings.PanelBackgroundColor.G,
                _winSettings.PanelBackgroundColor.B,
                alpha);
            FillRoundedRect(g, fill, 0, 0, contentWidth, height, PANEL_CORNER_RADIUS);

            // Header controls and the gizmo are drawn at fixed positions that the mouse handlers
            // test against.
            DrawGrip(g);
            DrawCloseButton(g);
            DrawHeightGizmo(g);

            // settings (left) and export (right) icon buttons
            DrawSettingsIcon(g);
            DrawExportIcon(g);

            // Vertical cursor for the first row: below the header, and below the logo strip when
            // one is shown.
            float cursorY = HEADER_HEIGHT;

            // Logo (if enabled) - align left, under header
            if (LogoMode != Dashboard.LogoDisplay.None)
            {
                DrawLogo(g);
                cursorY += LogoStripHeight;
            }
            // Every later column restarts at this y after a wrap.
            float columnTop = cursorY;
            float cursorX = WINDOW_MARGIN;
            int currentColumn = 0;
            // A row whose bottom would pass this line starts the next column, as long as one is
            // left.
            float maxColumnY = height - HEIGHT_GIZMO_HEIGHT - WINDOW_MARGIN;

            foreach (var it in _items)
            {
                if (it == null) continue;
                DrawItemMultiColumn(g, it,
                    ref cursorX, ref cursorY,
                    0, ref currentColumn,
                    columnTop, maxColumnY);
            }

        }

        /// <summary>
        /// Draws one row, then its expanded children depth-first, sharing x, y and the column index
        /// by reference so wrapping continues across the whole tree. Before each row, if the row
        /// would cross maxColumnY and a column remains, x jumps to the next column and y goes back
        /// to columnTop. In the last column rows keep going down. Each expanded group with children
        /// adds ExtraPaddingAfterNested times the padding after it.
        /// </summary>
        private void DrawItemMultiColumn(Graphics g, DashboardItem item,
            ref float x, ref float y, int indentOffset, ref int currentColumn,
            float columnTop, float maxColumnY)
        {

            // Check if we need to move to next column
            if (y + _lineHeight > maxColumnY && currentColumn < _columnCount - 1)
            {
                currentColumn++;
                // Move to next column
                x = WINDOW_MARGIN + currentColumn * (_widthPerColumn + _columnSpacing);
                y = columnTop;           // <-- reset to top of column
            }

            // Draw current item
            DrawItem(g, item, x, y, indentOffset);
            y += _lineHeight + _padding;

            // Recursively draw children if expanded
            if (item.ShowChildren)
            {
                foreach (var child in item.Children)
                {
                    if (child == null) continue;
                    // Children inherit the parent's indent plus _horizontalOffset, so depth 2 is
                    // indented by twice the offset.
                    DrawItemMultiColumn(g, child, ref x, ref y,
                        indentOffset + _horizontalOffset, ref currentColumn,
                        columnTop, maxColumnY);
                }
                if (item.Children.Count > 0)
                {
                    y += (float)(_padding * _props.ExtraPaddingAfterNested);
                }
            }
        }

        // Drawing
        private void DrawGrip(Graphics g)
        {
            // Draws a 3 by 3 grid of 2-pixel dots, 4 pixels apart, starting at (4, 4), in the
            // panel text colour at alpha 160.
            Color panelTextColor = GetPanelTextColor();
            Color faint = Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 160);
            float sz = 4;
            float x = 4, y = 4;
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                    g.FillRectangle(faint, x + col * sz, y + row * sz, 2, 2);
        }

        /// <summary>
        /// Picks the black or white bitmap by LogoMode and scales it into a new System.Drawing
        /// bitmap. It saves that as PNG into memory, loads it as an Eto bitmap and draws it at the
        /// left margin, 21 pixels down. The conversion runs on every paint, and any exception skips
        /// the logo silently.
        /// </summary>
        private void DrawLogo(Graphics g)
        {
            try
            {
                System.Drawing.Bitmap logo = LogoMode == Dashboard.LogoDisplay.Black
                    ? RENLAVIA.CorePublic.Resources.Icons.LINK_logo_Black
                    : RENLAVIA.CorePublic.Resources.Icons.LINK_logo_White;

                if (logo == null)
                    return;

                // At scale 1 the logo is 85 by 9 pixels. Below a scale of about 0.11 the height
                // truncates to 0 and the logo is skipped.
                int w = (int)(170 * _props.Scale * 0.5);  // Approx original 340 width, unscaled prop
                int h = (int)(18 * _props.Scale * 0.5);   // Approx original 36 height

                if (w < 1 || h < 1)
                    return;

                // Resize the System.Drawing bitmap
                using (var resized = new System.Drawing.Bitmap(w, h))
                {
                    using (var gg = System.Drawing.Graphics.FromImage(resized))
                    {
                        gg.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gg.DrawImage(logo, 0, 0, w, h);
                    }

                    // Convert to Eto.Drawing.Bitmap for drawing with Eto's Graphics
                    using (var ms = new System.IO.MemoryStream())
                    {
                        resized.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                        using (var etoBmp = new Eto.Drawing.Bitmap(ms))
                        {
                            float x = WINDOW_MARGIN; // left margin under header
                            float y = 21;
                            g.DrawImage(etoBmp, x, y, w, h);
                        }
                    }
                }
            }
            catch
            {
                // ignore drawing errors
            }
        }


        /// <summary>
        /// Gear: a circle of radius 4.2 centred at (30, 9) with six spokes 60 degrees apart, each
        /// running from 0.8 of the radius out to 6 pixels. Its position matches the settings hit
        /// area in OnCanvasMouseDown and OnCanvasMouseMove.
        /// </summary>
        private void DrawSettingsIcon(Graphics g)
        {
            float x0 = ICON_SIZE + 12;     // 24
            float y0 = 3f;
            Color panelTextColor = GetPanelTextColor();
            using (var pen = new Pen(Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 180), 1.2f))
            {
                float cx = x0 + ICON_SIZE / 2;  // 30
                float cy = y0 + ICON_SIZE / 2;  // 9
                float r = 4.2f;

                g.DrawEllipse(pen, cx - r, cy - r, r * 2, r * 2);

                float teethLen = 6f;
                for (int i = 0; i < 6; i++)
                {
                    double a = i * Math.PI / 3;
                    float x1 = cx + (float)(Math.Cos(a) * r * 0.8);
                    float y1 = cy + (float)(Math.Sin(a) * r * 0.8);
                    float x2 = cx + (float)(Math.Cos(a) * teethLen);
                    float y2 = cy + (float)(Math.Sin(a) * teethLen);
                    g.DrawLine(pen, x1, y1, x2, y2);
                }
            }
        }

        /// <summary>
        /// Arrow glyph: a vertical stroke with a two-line arrowhead ending at y 11 and a base line
        /// at y 13, centred at x 48. Its x range of 42 to 54 is the export hit area the mouse
        /// handlers use.
        /// </summary>
        private void DrawExportIcon(Graphics g)
        {
            float x0 = ICON_SIZE + 30;     // 42
            float y0 = 3f;
            Color panelTextColor = GetPanelTextColor();
            using (var pen = new Pen(Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 180), 1.2f))
            {
                float cx = x0 + ICON_SIZE / 2;   // 48
                float top = y0 + 2;            // 5
                float bottom = y0 + ICON_SIZE - 2; // 13

                g.DrawLine(pen, cx, top, cx, bottom - 2);
                g.DrawLine(pen, cx - 3, bottom - 5, cx, bottom - 2);
                g.DrawLine(pen, cx + 3, bottom - 5, cx, bottom - 2);

                g.DrawLine(pen,
                    x0 + 2,               bottom,
                    x0 + ICON_SIZE - 2,   bottom);
            }
        }

        /// <summary>
        /// Draws an X in a 14-pixel box whose left edge is 24 pixels in from the content's right
        /// edge. The close hit test widens this box by 2 pixels on each side.
        /// </summary>
        private void DrawCloseButton(Graphics g)
        {
            float cx = _contentWidth - CLOSE_SIZE - CLOSE_HORIZONTAL_INSET;
            float cy = 2f;
            Color panelTextColor = GetPanelTextColor();
            using var pen = new Pen(Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 180), 1.5f);
            g.DrawLine(pen, cx + 2, cy + 2, cx + CLOSE_SIZE - 2, cy + CLOSE_SIZE - 2);
            g.DrawLine(pen, cx + CLOSE_SIZE - 2, cy + 2, cx + 2, cy + CLOSE_SIZE - 2);
        }

        /// <summary>
        /// Draws three 32-pixel lines, 3 pixels apart, centred in a 40-pixel slot just above the
        /// bottom of the canvas. The mouse handlers treat the bottom 14 pixels across the full
        /// width as its hit area.
        /// </summary>
        private void DrawHeightGizmo(Graphics g)
        {
            // Bottom edge of the panel: 3 stacked lines in panel text color
            Color panelTextColor = GetPanelTextColor();
            Color etoColor = Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 160);

            float cx = (_contentWidth - HEIGHT_GIZMO_WIDTH) * 0.5f;
            float gizmoY = _canvas.Height - HEIGHT_GIZMO_HEIGHT - 2;

            using (var pen = new Pen(etoColor, 1.0f))
            {
                for (int i = 0; i < 3; i++)
                {
                    float y = gizmoY + 1f + i * 3f;
                    g.DrawLine(pen, cx + 4, y, cx + HEIGHT_GIZMO_WIDTH - 4, y);
                }
            }
        }

        /// <summary>
        /// Returns all items of the tree depth-first, skipping null entries.
        /// </summary>
        private static IEnumerable<DashboardItem> GetFlatItems(IEnumerable<DashboardItem> items)
        {
            // Each parent is yielded before its children, and children are walked whether or not
            // ShowChildren is set.
            foreach (var it in items)
            {
                if (it == null) continue;
                yield return it;
                foreach (var child in GetFlatItems(it.Children))
                    yield return child;
            }
        }


        /// <summary>
        /// Draws one row in this order: background box, then either a stacked segment bar (for a
        /// partitioned item with nested items) or a single value bar, then the hover overlay,
        /// target pins, text, expand indicator and pin glyph. A positive indent shifts the bar
        /// right, and any indent shrinks its width by the indent's absolute value.
        /// </summary>
        private void DrawItem(Graphics g, DashboardItem item,
                      float barX, float barY, int indentOffset)
        {
            // Recorded on every paint, so the hover anchor uses the row position from the latest
            // paint.
            _itemBarY[item] = barY;

            int barWidth = _widthPerColumn - Math.Abs(indentOffset);
            float barOffsetX = barX + (indentOffset > 0 ? indentOffset : 0);

            bool isHighlighted = _highlightedItem == item;

            Color barColor = ToEtoColor(item.Color);
            // The row background is black with alpha BackgroundOpacity * 255; 0.3 gives 76.
            Color backgroundColor = Color.FromArgb(0, 0, 0, (int)(_props.BackgroundOpacity * 255));

            // ── Background box (always full bar width) ────────────────────
            FillRoundedRect(g, backgroundColor,
                            barOffsetX, barY, barWidth, _lineHeight, CORNER_RADIUS);

            // ── Value bar / Year-partitioned bar ─────────────────────────
            if (isHighlighted)
            {
                // Hover brightens each channel by 40, capped at 255, and fixes alpha at 230, so
                // (200, 100, 50) becomes (240, 140, 90).
                int lift = 40;
                barColor = Color.FromArgb(
                System.Math.Min(255, barColor.Rb + lift),
                System.Math.Min(255, barColor.Gb + lift),
                System.Math.Min(255, barColor.Bb + lift),
                230);
            }

            if (item is DashboardItemPartitioned partitioned
                && partitioned.NestedItems is { Count: > 0 })
            {
                // ── Stacked segment bar (weight per nested item) ──────────
                double total = partitioned.NestedItems
                    .Where(ni => ni != null)
                    .Sum(ni => ni.Value);

                // Sets the scale for segment widths. With CapMinMax the segments together span the
                // inner width. Otherwise a positive MaxValue is the full-bar value, with the total
                // as fallback. A zero or negative scale becomes 1 so the division stays defined.
                double scaleMax = partitioned.CapMinMax
                    ? total
                    : (partitioned.MaxValue > 0 ? partitioned.MaxValue : total);
                if (scaleMax <= 0) scaleMax = 1;

                // Inner bar geometry
                int innerX = (int)(barOffsetX + _frame);
                int innerY = (int)(barY + _frame);
                int innerH = _lineHeight - _frame * 2;
                float cursor = innerX;

                for (int si = 0; si < partitioned.NestedItems.Count; si++)
                {
                    var seg = partitioned.NestedItems[si];
                    if (seg == null) continue;

                    bool segHighlighted = _highlightedItem == seg;
                    // Each segment's width is its share of the inner width. Values 10 and 30 with
                    // scaleMax 40 on a 300-pixel bar with frame 2 give 74 and 222 pixels. A
                    // 1-pixel minimum keeps tiny or zero segments visible, and each segment is
                    // followed by a 1-pixel gap.
                    float segW = (float)(seg.Value / scaleMax * (barWidth - _frame * 2));
                    if (segW < 1) segW = 1;

                    // Item colour of the nested item, lifted when hovered
                    Color segColor = ToEtoColor(seg.Color);
                    
                   if (segHighlighted) { 
                        int lift = 40;
                        segColor = Color.FromArgb(
                        System.Math.Min(255, segColor.Rb + lift),
                        System.Math.Min(255, segColor.Gb + lift),
                        System.Math.Min(255, segColor.Bb + lift),
                        230);
                    }


                    FillRoundedRect(g, segColor,
                                    cursor, innerY, segW, innerH, CORNER_RADIUS);
                    cursor += segW + 1;
                }
            }
            else
            {
                // ── Normal single value bar ───────────────────────────────
                double ratio = item.MaxValue != item.MinValue
                    ? (item.Value - item.MinValue) / (item.MaxValue - item.MinValue)
                    : 1;
                // The ratio is the value's position between MinValue and MaxValue: 25 in 0..100
                // gives 0.25, and equal bounds give 1. Without CapMinMax the ratio is used
                // unclamped.
                if (item.CapMinMax)
                    ratio = Math.Min(1, Math.Max(0, ratio));
                if (item.Value == 0 && item.MaxValue == 0 && item.MinValue == 0)
                    ratio = 1;

                // The value bar is inset by the frame on each side and drawn only when it is wider
                // than both frames together. Ratio 0.25 on 300 pixels with frame 2 gives 75, drawn
                // 71 wide.
                int barValueWidth = (int)(barWidth * ratio);
                if (barValueWidth > _frame * 2)
                    FillRoundedRect(g, barColor,
                                    barOffsetX + _frame, barY + _frame,
                                    barValueWidth - _frame * 2, _lineHeight - _frame * 2,
                                    CORNER_RADIUS);
            }
            // A translucent white wash and a light outline over the whole row mark a hovered row
            // on top of either bar type.
            if (isHighlighted)
            {
                FillRoundedRect(g, Color.FromArgb(255, 255, 255, 35),
                barOffsetX, barY, barWidth, _lineHeight, CORNER_RADIUS);
                StrokeRoundedRect(g, Color.FromArgb(255, 255, 255, 100), 1f,
                barOffsetX, barY, barWidth, _lineHeight, CORNER_RADIUS);
            }
            // ── Bar box frame ─────────────────────────────────────────────
            RectangleF barRect = new RectangleF(
                barOffsetX, barY, barWidth, _lineHeight);

            // ── Targets (small rectangle-pins at the bar edge) ────────────
            if (_props.ShowTargets)
            {
                // Each target is a slab at the target's position along the bar: green when the
                // item value is at or above it, red otherwise.
                foreach (var target in item.Targets)
                {
                    RectangleF tr = GetTargetPinRect(item, target, barRect);

                    // colour: green if target met, red if not
                    Color tc = item.Value >= target.Value
                        ? Color.FromArgb(10, 100, 10, 210)
                        : Color.FromArgb(150, 0, 0, 210);

                    g.FillRectangle(tc, tr.X, tr.Y, tr.Width, tr.Height);

                    // highlight outline when hovered
                    if (target == _highlightedTarget && item == _highlightedTargetItem)
                    {
                        using (var pen = new Pen(Color.FromArgb(255, 255, 255, 220), 1.5f))
                            g.DrawRectangle(pen, tr.X - 1, tr.Y - 1, tr.Width + 2, tr.Height + 2);
                    }
                }
            }


            // ── Text ──────────────────────────────────────────────────────
            DrawBarText(g, item, barOffsetX, barY, barWidth);

            // ── Expand indicator ──────────────────────────────────────────
            if (item.Children.Count > 0)
            {
                // Centred in the first line-height square of the bar, which DrawBarText leaves
                // empty before the name.
                DrawExpandIndicator(g,
                    barOffsetX + _lineHeight * 0.5f,
                    barY + _lineHeight * 0.5f,
                    item.ShowChildren);
            }

            // ── Pin glyph at row right edge (objects pinned to viewports) ─
            var pinRect = GetPinGlyphRect(item, barRect);
            // Null when pins are off, or when neither this item nor anything GetAll(allowParents:
            // true) returns has associated geometry.
            if (pinRect != null)
            {
                Color pinColor;
                // Solid green when this row itself is pinned and has geometry. Dim green when any
                // item from GetAll(allowParents: true) is pinned and has geometry. Grey otherwise.
                if (item.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn && (item.AssociatedGeometry?.Count > 0))
                {
                    pinColor = Color.FromArgb(20, 160, 20, 200); // green solid
                }
                else if ((item.GetAll(allowParents: true).Any(i => i.AssociatedGeometry?.Count > 0 && i.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn))) 
                {
                    pinColor = Color.FromArgb(20, 160, 20, 120); // green dim
                }
                else
                {
                    pinColor = Color.FromArgb(140, 140, 140, 120); // grey
                }
                var r = pinRect.Value;
                g.FillRectangle(pinColor, r.X, r.Y, r.Width, r.Height);
                using (var pen = new Pen(Color.FromArgb(0, 0, 0, 100), 0.8f))
                    g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }

        /// <summary>
        /// Draws the name left-aligned after a one-line-height gap. When ShowValueInName is set it
        /// also draws the pre-units, formatted value and units right-aligned inside the frame. Each
        /// string is drawn first as a black shadow at alpha 100, offset by 1 pixel.
        /// </summary>
        private void DrawBarText(Graphics g, DashboardItem item,
                         float barX, float barY, int fullWidth)
        {
            Color textColor = ToEtoColor(item.TextColor);
            Color shadowCol = Color.FromArgb(0, 0, 0, 100);

            // The text top is centred on the row by half the font size, then moved down 2 plus the
            // configured offset: a 20-pixel row with font 12 gives barY + 4 + 2 + offset.
            float textY = barY
                          + (_lineHeight * 0.5f - _fontSize * 0.5f)
                          + 2
                          + _textVerticalOffset;

            // The point size is 0.75 of the scaled font size with a floor of 6, so 12 gives 9. The
            // configured bar font is used unless FontBar is null.
            using (var font = new Font(
                _props.FontBar ?? "Rubik",
                Math.Max(6f, _fontSize * 0.75f)))
            {
                // ---- Name ----
                // Shift text right if icon is shown
                float iconW = _lineHeight;
                float textLeft = barX + iconW;

                // ---- Compute value text up-front (needed for left-shift) ----
                string valueText = null;
                float valueWidth = 0f;
                if (item.ShowValueInName)
                {
                    // Trim removes the spaces left by an empty PreUnits or Units, so a bare value
                    // yields just the value.
                    valueText = (item.PreUnits + " "
                                  + item.ValueFormatted + " "
                                  + item.Units).Trim();
                    valueWidth = g.MeasureString(font, valueText).Width;
                }

                g.DrawText(font, shadowCol, textLeft + 1, textY + 1, item.Name);
                g.DrawText(font, textColor, textLeft, textY, item.Name);


                // ---- Value, right-aligned when ShowValueInName = true ----
                if (valueText != null)
                {
                    // The value's right edge sits 3 pixels inside the frame: bar X 10, width 300,
                    // frame 2 and a 40-pixel value give 10 + 300 - 2 - 40 - 3 = 265.
                    float vx = barX + fullWidth - _frame - valueWidth - 3;

                    g.DrawText(font, shadowCol, vx + 1, textY + 1, valueText);
                    g.DrawText(font, textColor, vx, textY, valueText);
                }
            }
        }

        /// <summary>
        /// Draws a minus sign with a half-length of 0.2 line heights, plus a vertical stroke when
        /// collapsed, so collapsed rows show + and expanded rows show -.
        /// </summary>
        private void DrawExpandIndicator(Graphics g, float cx, float cy, bool expanded)
        {
            float d = _lineHeight * 0.2f;
            Color panelTextColor = GetPanelTextColor();
            using (var pen = new Pen(Color.FromArgb(panelTextColor.Rb, panelTextColor.Gb, panelTextColor.Bb, 180), 1.5f))
            {
                g.DrawLine(pen, cx - d, cy, cx + d, cy);
                if (!expanded)
                    g.DrawLine(pen, cx, cy - d, cx, cy + d);
            }
        }

        /// <summary>
        /// Chooses the override colour, then a non-transparent BackgroundColor, then black or white
        /// from the viewport background's weighted luminance, each at alpha 140. If reading the
        /// Rhino settings throws, black is used.
        /// </summary>
        private Color GetPanelBackgroundColor()
        {
            if (_props.BackgroundColorOverride.HasValue)
            {
                var c = _props.BackgroundColorOverride.Value;
                return Color.FromArgb(c.R, c.G, c.B, 140);
            }

            if (_props.BackgroundColor.A > 0)
            {
                var c = _props.BackgroundColor;
                return Color.FromArgb(c.R, c.G, c.B, 140);
            }

            try
            {
                var rb = Rhino.ApplicationSettings.AppearanceSettings.ViewportBackgroundColor;
                return (0.2126 * rb.R + 0.7152 * rb.G + 0.0722 * rb.B) > 128
                    ? Color.FromArgb(255, 255, 255, 140)
                    : Color.FromArgb(0, 0, 0, 140);
            }
            catch
            {
                return Color.FromArgb(0, 0, 0, 140);
            }
        }

        /// <summary>
        /// Same precedence as the background choice, but returns opaque black for light colours and
        /// opaque white for dark ones. It compares 0.2126 R + 0.7152 G + 0.0722 B against 128:
        /// (200, 200, 200) scores 200 and gets black text, (40, 60, 80) scores about 57 and gets
        /// white text. Any exception returns white.
        /// </summary>
        private Color GetPanelTextColor()
        {
            try
            {
                if (_props.BackgroundColorOverride.HasValue)
                {
                    var c = _props.BackgroundColorOverride.Value;
                    return (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) > 128
                        ? Color.FromArgb(0, 0, 0, 255)
                        : Color.FromArgb(255, 255, 255, 255);
                }

                if (_props.BackgroundColor.A > 0)
                {
                    var c = _props.BackgroundColor;
                    return (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) > 128
                        ? Color.FromArgb(0, 0, 0, 255)
                        : Color.FromArgb(255, 255, 255, 255);
                }

                var rb = Rhino.ApplicationSettings.AppearanceSettings.ViewportBackgroundColor;
                return (0.2126 * rb.R + 0.7152 * rb.G + 0.0722 * rb.B) > 128
                    ? Color.FromArgb(0, 0, 0, 255)
                    : Color.FromArgb(255, 255, 255, 255);
            }
            catch
            {
                return Color.FromArgb(255, 255, 255, 255);
            }
        }

        /// <summary>
        /// Returns the pin-rectangle that spans the target bar.
        /// Uses full bar height minus waterline padding
        /// so the pins double as a restrained section waterline.
        /// </summary>
        private RectangleF GetTargetPinRect(DashboardItem item, DashboardTarget target,
                                    RectangleF barRect)
        {
            // Places the target along the bar with the same min-max mapping as the value bar, but
            // unclamped; equal bounds put the pin at the left edge. Target 150 in 0..200 on a
            // 300-pixel bar gives an offset of 225.
            double ratio = item.MaxValue != item.MinValue
                ? (target.Value - item.MinValue) / (item.MaxValue - item.MinValue)
                : 0;
            int tx = (int)(barRect.Width * ratio);

            // Width = small slab (4px at scale 1.0, at least 3px), full bar height plus padding
            float slabW = Math.Max(3f, 4f * (float)_props.Scale);
            return new RectangleF(
                barRect.X + tx,
                barRect.Y - _padding * 0.5f,
                slabW,
                barRect.Height + _padding
            );
        }

        /// <summary>Returns the pin-glyph toggle rect at the row’s right edge, or null if not applicable.</summary>
        private RectangleF? GetPinGlyphRect(DashboardItem item, RectangleF barRect)
        {
            if (!_props.ShowPinObjects)
                return null;

            bool hasObjects = item.AssociatedGeometry != null && item.AssociatedGeometry.Count > 0
                || item.GetAll(allowParents: true).Any(i => (i.AssociatedGeometry != null && i.AssociatedGeometry.Count > 0));
            if (!hasObjects)
                return null;

            // Slotted in the dedicated right-edge pin column (placed after
            // barRect in ComputeWindowSize when ShowPinObjects is enabled), 3 px from bar right edge.
            float rightEdge = barRect.X + barRect.Width + PIN_GLYPH_SPACER;
            float glyphY = barRect.Y + (barRect.Height - PIN_GLYPH_SIZE) * 0.5f;
            return new RectangleF(rightEdge, glyphY, PIN_GLYPH_SIZE, PIN_GLYPH_SIZE);
        }

        // --- Tooltip window helpers ---
        private void ShowTooltipWindow()
        {
            // Builds the item tooltip text from _highlightedItem, sizes the shared tooltip form to
            // it, and places it to the right of _highlightedBarRect in screen coordinates. Without
            // a highlighted item the tooltip is hidden instead.
            if (_highlightedItem == null)
            {
                HideTooltipWindow();
                return;
            }

            // Build tooltip text

            // Build enriched header: "<Category>, <ItemName>: <value> <unit>"
            // Falls back to plain name when item has no parent.
            var parentItem = _highlightedItem.Parent;
            // Header example: parent Energy, item Heating, value 12.5 and units kWh give "Energy,
            // Heating: 12.5 kWh". Empty units add nothing.
            if (parentItem != null)
                _tooltipHeader = $"{parentItem.Name}, {_highlightedItem.Name}: {_highlightedItem.ValueFormatted}" +
                    (!string.IsNullOrEmpty(_highlightedItem.Units) ? " " + _highlightedItem.Units : "");
            else
                _tooltipHeader = _highlightedItem.Name + ": " + _highlightedItem.ValueFormatted +
                    (!string.IsNullOrEmpty(_highlightedItem.Units) ? " " + _highlightedItem.Units : "");
            
            // The body holds the parent description, the item description, the target list and the
            // child list, with sections separated by blank lines.
            var sb = new StringBuilder();
            // Prepend parent description (if any) before the item's own description.
            if (parentItem != null && !string.IsNullOrEmpty(parentItem.Description))
                sb.Append(parentItem.Description + "\n\n");

            if (!string.IsNullOrEmpty(_highlightedItem.Description))
            {
                sb.Append(_highlightedItem.Description);
            }

            // Include targets on the hovered item only
            if (_highlightedItem.Targets.Count > 0)
            {
                sb.Append("\n\nTargets:");
                foreach (var target in _highlightedItem.Targets)
                {
                    sb.Append($"\n- {target.Name}: {target.ValueFormatted} {_highlightedItem.Units}");
                }
            }

            // list sub categories for the currently hovered item only if there are children, less than 20, and are currently displayed
            if (_highlightedItem.Children.Count > 0 && _highlightedItem.Children.Count < 20)
            {
                // With 1 to 19 children, each child is listed with its value and units, marked
                // hidden when the group is collapsed. With 20 or more, only the count is given.
                sb.Append($"\n\nSub Categories available:");

                foreach (var item in _highlightedItem.Children)
                {
                    if (item == null) continue;
                    sb.Append($"\n- {item.Name} {item.ValueFormatted} {item.Units}");
                    if (!_highlightedItem.ShowChildren)
                        sb.Append($" (hidden)");
                }
            }
            else if (_highlightedItem.Children.Count >= 20)
            {
                sb.Append($"\n{_highlightedItem.Children.Count} Subcategories available...");
            }

            // Trimming removes leading blank lines left when the first sections are empty, and any
            // trailing whitespace, so the measured size matches what is drawn.
            _tooltipBody = sb.ToString().TrimEnd('\r', '\n', ' ').TrimStart('\n', ' ');

            // The tooltip form is created lazily and reused across hovers, and replaced if it was
            // disposed. It does not take activation when shown.
            if (_tooltipWindow == null || _tooltipWindow.IsDisposed)
            {
                _tooltipWindow = new Form
                {
                    WindowStyle = WindowStyle.None,
                    Topmost = true,
                    ShowActivated = false,
                    ShowInTaskbar = false,
                    AutoSize = false,
                    Resizable = false,
                    MovableByWindowBackground = false,
                    BackgroundColor = Colors.Transparent  // let the drawable's FillRectangle alpha show
                };

                _tooltipCanvas = new Drawable
                {
                    BackgroundColor = Colors.Transparent
                };
                _tooltipCanvas.Paint += OnTooltipPaint;
                _tooltipWindow.Content = _tooltipCanvas;
            }

            // Text is measured on a 1 by 1 offscreen bitmap with the same fonts OnTooltipPaint
            // draws with, so the window size fits the drawn text.
            using (var measureBmp = new Bitmap(1, 1, PixelFormat.Format32bppRgba))
            using (var g = new Graphics(measureBmp))
            {
                float scale = (float)_props.Scale;
                string barFontName = _props.FontBar ?? "Rubik";
                string descFontName = _props.FontDescription ?? "Arial Unicode MS";

                using (var headerFont = new Font(barFontName, Math.Max(6f, 11f * scale * 0.75f)))
                using (var descFont = new Font(descFontName, Math.Max(6f, 9f * scale * 0.75f)))
                {
                    var headerSize = string.IsNullOrEmpty(_tooltipHeader) ? SizeF.Empty : g.MeasureString(headerFont, _tooltipHeader);
                    var descSize = string.IsNullOrEmpty(_tooltipBody) ? SizeF.Empty : g.MeasureString(descFont, _tooltipBody);

                    // Adds 24 pixels of width and 28 of height around the text: a 200 by 16 header
                    // over a 180 by 40 body gives 224 by 84.
                    int tw = (int)(Math.Max(headerSize.Width, descSize.Width) + 24);
                    int th = (int)(headerSize.Height + descSize.Height + 28);

                    _tooltipCanvas.Size = new Size(tw, th);
                    _tooltipWindow.Size = new Size(tw, th);

                    // _highlightedBarRect is in canvas coordinates. Adding the form's Location
                    // converts it to screen coordinates, since the canvas is the form's whole
                    // content.
                    int x = Location.X + (int)_highlightedBarRect.Right + TOOLTIP_OFFSET;
                    int y = Location.Y + (int)_highlightedBarRect.Y;
                    _tooltipWindow.Location = new Point(x, y);
                    _tooltipCanvas.Invalidate();
                    if (!_tooltipWindow.Visible)
                        _tooltipWindow.Show();
                }
            }
        }

        /// <summary>
        /// Hides without disposing, so the next tooltip can reuse the form.
        /// </summary>
        private void HideTooltipWindow()
        {
            if (_tooltipWindow != null && !_tooltipWindow.IsDisposed && _tooltipWindow.Visible)
                _tooltipWindow.Visible = false;
        }

        private void ShowButtonTooltip(ButtonHoverState button, PointF mousePos)
        {
            // Maps the hover zone to a fixed label; None gives an empty label and hides the
            // tooltip. The label becomes the header with an empty body, and the form is sized to
            // it and placed 8 pixels down and right of the cursor.
            string tooltip = button switch
            {
                ButtonHoverState.Drag => "Drag to move",
                ButtonHoverState.Settings => "Settings",
                ButtonHoverState.Export => "Export",
                ButtonHoverState.Close => "Close",
                ButtonHoverState.HeightGizmo => "Drag to resize height",
                _ => ""
            };

            if (string.IsNullOrEmpty(tooltip))
            {
                HideTooltipWindow();
                return;
            }

            _tooltipHeader = tooltip;
            _tooltipBody = "";

            // Same lazy creation as the item tooltip, so whichever builder runs first creates the
            // shared form and canvas.
            if (_tooltipWindow == null || _tooltipWindow.IsDisposed)
            {
                _tooltipWindow = new Form
                {
                    WindowStyle = WindowStyle.None,
                    Topmost = true,
                    ShowActivated = false,
                    ShowInTaskbar = false,
                    AutoSize = false,
                    Resizable = false,
                    MovableByWindowBackground = false,
                    BackgroundColor = Color.FromArgb(0, 0, 0, 0)  // let the drawable's FillRectangle alpha show
                };

                _tooltipCanvas = new Drawable();
                _tooltipCanvas.Paint += OnTooltipPaint;
                _tooltipWindow.Content = _tooltipCanvas;
            }

            using (var measureBmp = new Bitmap(1, 1, PixelFormat.Format32bppRgba))
            using (var g = new Graphics(measureBmp))
            {
                float scale = (float)_props.Scale;
                using (var font = new Font(_props.FontBar ?? "Rubik", Math.Max(6f, 11f * scale * 0.75f)))
                {
                    var size = g.MeasureString(font, tooltip);
                    int tw = (int)(size.Width + 24);
                    // Button tooltips add 24 pixels of width and 20 of height to the single
                    // measured line.
                    int th = (int)(size.Height + 20);

                    _tooltipCanvas.Size = new Size(tw, th);
                    _tooltipWindow.Size = new Size(tw, th);
                    _tooltipWindow.Location = new Point(
                        Location.X + (int)mousePos.X + TOOLTIP_OFFSET,
                        Location.Y + (int)mousePos.Y + TOOLTIP_OFFSET);
                    _tooltipCanvas.Invalidate();
                    if (!_tooltipWindow.Visible)
                        _tooltipWindow.Show();
                }
            }
        }

        /// <summary>
        /// Shared painter for every tooltip kind: a near-opaque white rounded box with a grey
        /// outline, the header in black at (10, 8), and the body in dark grey in the description
        /// font, 4 pixels below the header's measured height.
        /// </summary>
        private void OnTooltipPaint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            int w = _tooltipCanvas.Width;
            int h = _tooltipCanvas.Height;

            // Rounded rectangle background with uniform border
            FillRoundedRect(g, Color.FromArgb(255, 255, 255, 235), 0, 0, w, h, 6f);
            StrokeRoundedRect(g, Color.FromArgb(200, 200, 200, 180), 1f, 0, 0, w, h, 5f);

            float scale = (float)_props.Scale;
            string barFontName = _props.FontBar ?? "Rubik";
            string descFontName = _props.FontDescription ?? "Arial Unicode MS";

            using (var headerFont = new Font(barFontName, Math.Max(6f, 11f * scale * 0.75f)))
            using (var descFont = new Font(descFontName, Math.Max(6f, 9f * scale * 0.75f)))
            {
                float y = 8;

                // Draw header
                if (!string.IsNullOrEmpty(_tooltipHeader))
                {
                    g.DrawText(headerFont, Color.FromArgb(0, 0, 0, 255), 10, y, _tooltipHeader);
                    y += g.MeasureString(headerFont, _tooltipHeader).Height + 4;
                }

                // Draw body (description font)
                if (!string.IsNullOrEmpty(_tooltipBody))
                {
                    g.DrawText(descFont, Color.FromArgb(0x28, 0x28, 0x28, 0xFF), 10, y, _tooltipBody);
                }
            }
        }

        // --- Shape helpers --------------------------------------------------

        // Fills a rounded rectangle path
        private static void FillRoundedRect(Graphics g, Color color,
                                            float x, float y,
                                            float w, float h, float r)
        {
            // Zero or negative sizes draw nothing. The radius is capped at half the smaller side,
            // so a 10 by 3 box with radius 2 uses 1.5.
            if (w <= 0 || h <= 0) return;
            r = Math.Min(r, Math.Min(w * 0.5f, h * 0.5f));
            using (var path = BuildRoundedRectPath(x, y, w, h, r))
                g.FillPath(color, path);
        }

        // Outlines a rounded rectangle path
        private static void StrokeRoundedRect(Graphics g, Color color, float penWidth,
                                              float x, float y,
                                              float w, float h, float r)
        {
            // Same guard and radius cap as FillRoundedRect, so a fill and its outline follow the
            // same shape.
            if (w <= 0 || h <= 0) return;
            r = Math.Min(r, Math.Min(w * 0.5f, h * 0.5f));
            using (var path = BuildRoundedRectPath(x, y, w, h, r))
            using (var pen = new Pen(color, penWidth))
                g.DrawPath(pen, path);
        }

        // Shared path builder: arcs at each corner, straight edges between them
        private static Eto.Drawing.GraphicsPath BuildRoundedRectPath(
            float x, float y, float w, float h, float r)
        {
            // 4 arcs: TL, TR, BR, BL
            // Eto WPF path winding: clockwise in screen-space (Y down)
            var path = new Eto.Drawing.GraphicsPath();
            // Each corner arc sits in a d-by-d box at its corner, and the straight edges join the
            // arcs' end points, so r = 0 degenerates to a plain rectangle.
            float d = r * 2;

            path.AddArc(x,         y,         d, d,  180, 90);  // top-left
            path.AddLine(x + r,    y,         x + w - r,  y);
            path.AddArc(x + w - d, y,         d, d,   270, 90);  // top-right
            path.AddLine(x + w,    y + r,     x + w, y + h - r);
            path.AddArc(x + w - d, y + h - d, d, d,     0, 90);  // bottom-right
            path.AddLine(x + w - r,y + h,     x + r,     y + h);
            path.AddArc(x,         y + h - d, d, d,    90, 90);  // bottom-left
            path.AddLine(x,        y + h - r, x,          y + r);

            path.CloseFigure();
            return path;
        }
        /// <summary>
        /// Copies each channel from a System.Drawing colour, alpha included.
        /// </summary>
        private static Color ToEtoColor(System.Drawing.Color c) =>
            Color.FromArgb(c.R, c.G, c.B, c.A);

        // ----- Interactions -----
        private void OnCanvasMouseDown(object sender, MouseEventArgs e)
        {
            // Zones are tested in a fixed order: close, settings, export, header drag, height
            // gizmo, pin glyph, then rows. The header drag zone overlaps the settings and export
            // icons, so those are tested before it. The first match handles the event and returns.
            var loc = e.Location;

            // Close button
            if (loc.X >= _contentWidth - CLOSE_SIZE - CLOSE_HORIZONTAL_INSET - 2 && loc.X <= _contentWidth - CLOSE_HORIZONTAL_INSET + 2 && loc.Y <= HEADER_HEIGHT - 2)
            {
                // Close zone: with a content width of 340 it accepts x from 314 to 332 and y up to
                // 16, slightly wider than the drawn X.
                Close();
                e.Handled = true;
                return;
            }

            // Settings (left) – x: 24..36, y ~ 2..14
            float settingsX = ICON_SIZE + 12;
            if (loc.X >= settingsX && loc.X <= settingsX + ICON_SIZE && loc.Y <= HEADER_HEIGHT)
            {
                OpenSettingsDialog();
                e.Handled = true;
                return;
            }

            // Export (right) – x: 42..54, y ~ 2..14  (top-left ICON_SIZE + 30)
            float exportX = ICON_SIZE + 30;
            if (loc.X >= exportX && loc.X <= exportX + ICON_SIZE && loc.Y <= HEADER_HEIGHT)
            {
                OpenExportDialog();
                e.Handled = true;
                return;
            }

            // Drag handle (top area)
            if (loc.Y < HEADER_HEIGHT && loc.X < _contentWidth - CLOSE_SIZE - 4)
            {
                // A drag starts anywhere in the header left of the close area that no icon has
                // already claimed.
                _dragging = true;
                _dragStart = loc;
                e.Handled = true;
                return;
            }

            // Height gizmo (bottom edge)
            if (loc.Y >= _canvas.Height - HEIGHT_GIZMO_HEIGHT - 6)
            {
                // The bottom 14 pixels of the canvas start a height drag. The start point and the
                // current canvas height become the baseline for OnCanvasMouseMove.
                _heightDragging = true;
                _heightDragStart = loc;
                _heightDragStartValue = _canvas.Height;
                e.Handled = true;
                return;
            }

            // Scaled metrics are refreshed before the glyph and row hit tests, which walk the
            // layout with them.
            UpdateScales();
            // Pin-glyph “dot” click: toggle the row’s PinnedPreview on/off.
            if (_props.ShowPinObjects && e.Buttons == MouseButtons.Primary)
            {
                var hitPin = HitTestPinGlyphs(loc);
                if (hitPin != null)
                {
                    // A glyph click turns Off into AlwaysOn and any other mode into Off, then
                    // repaints both the dashboard and the viewports.
                    hitPin.PinnedPreview = hitPin.PinnedPreview == DashboardItem.PinPreviewMode.Off
                        ? DashboardItem.PinPreviewMode.AlwaysOn
                        : DashboardItem.PinPreviewMode.Off;
                    _canvas.Invalidate();
                    RedrawViewports?.Invoke();
                    e.Handled = true;
                    return;
                }
            }
            var item = HitTestItems(loc);
            if (item == null)
                return;

            // The secondary button opens the context menu for the row or partition segment that
            // was hit. A primary click on a row is only marked handled.
            if (e.Buttons == MouseButtons.Alternate)
            {
                ShowContextMenu(item);
                e.Handled = true;
                return;
            }

            e.Handled = true;
        }

        private void OnCanvasMouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A primary double-click on a row with children toggles ShowChildren and relays out
            // the window, since the height and possibly the column count change. Rows without
            // children ignore it. On a partitioned bar the nested item that was hit is the one
            // tested.
            if (e.Buttons != MouseButtons.Primary)
                return;

            UpdateScales();
            var item = HitTestItems(e.Location);
            if (item == null)
                return;

            if (item.Children.Count > 0)
            {
                item.ShowChildren = !item.ShowChildren;
                RefreshDashboard();
                RedrawViewports?.Invoke();
                e.Handled = true;
            }
        }

        private void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging)
            {
                // The window moves by the cursor's offset from the press point. Clamping to the
                // screen waits until mouse up.
                var delta = e.Location - _dragStart;
                Location = new Point(
                    Location.X + (int)delta.X,
                    Location.Y + (int)delta.Y);
                e.Handled = true;
                return;
            }

            if (_heightDragging)
            {
                // Drag downward increases height; drag up decreases.
                var delta = e.Location - _heightDragStart;
                // The new budget is the starting canvas height plus the vertical drag, at least
                // 100. Starting at 600 and dragging up 150 gives 450.
                _availableHeight = Math.Max(
                    100,
                    _heightDragStartValue + (int)delta.Y
                );

                // Preview resize while dragging
                var newSize = ComputeWindowSize();

                // Keep the window bottom below the cursor while dragging
                int gizmoY = (int)e.Location.Y + HEIGHT_GIZMO_HEIGHT + 4;
                // When the content is shorter than the budget, the computed size would not reach
                // the cursor. Growing the window to 12 pixels below the cursor keeps the gizmo
                // under the pointer until mouse up relays out.
                if (newSize.Height < gizmoY)
                    newSize = new Size(newSize.Width, gizmoY);

                _canvas.Size = newSize;
                Size = newSize;
                _canvas.Invalidate();
                e.Handled = true;
                return;
            }


            // Hover handling: button zones first, then the pin glyph, then the row and target
            // under the cursor. Repaint and tooltip updates happen only when something changed or
            // a pin glyph is hovered.
            var loc = e.Location;

            // --- determine button hover state and pin-dot hover ---
            var prevButton = _hoveredButton;
            // Hover state is cleared on each move and rebuilt, with prevButton kept to detect a
            // change.
            _hoveredButton = ButtonHoverState.None;
            _hoveredPinGlyph = null;
            _hoveredPinGlyphItem = null;

            if (loc.X >= _contentWidth - CLOSE_SIZE - CLOSE_HORIZONTAL_INSET - 2 && loc.X <= _contentWidth - CLOSE_HORIZONTAL_INSET + 2 && loc.Y <= HEADER_HEIGHT - 2)
            {
                _hoveredButton = ButtonHoverState.Close;
            }
            else if (loc.X >= ICON_SIZE + 12 && loc.X <= ICON_SIZE * 2 + 12 && loc.Y <= HEADER_HEIGHT)
            {
                // Settings hover spans x 24 to 36, the same range as the click test.
                _hoveredButton = ButtonHoverState.Settings;
            }
            else if (loc.X >= ICON_SIZE + 30 && loc.X <= ICON_SIZE * 2 + 30 && loc.Y <= HEADER_HEIGHT)
            {
                _hoveredButton = ButtonHoverState.Export;
            }
            else if (loc.Y < HEADER_HEIGHT && loc.X < 18)
            {
                // The drag tooltip shows only over the grip at the left of the header, although
                // pressing anywhere in the header's drag zone starts a drag.
                _hoveredButton = ButtonHoverState.Drag;
            }
            else if (loc.Y >= _canvas.Height - HEIGHT_GIZMO_HEIGHT - 6 && loc.Y <= _canvas.Height)
            {
                _hoveredButton = ButtonHoverState.HeightGizmo;
            }
            else if (_props.ShowPinObjects)
            {
                // Hit-test: check if cursor is over any pinned item's dot rect.
                var hit = HitTestPinGlyphs(loc);
                if (hit != null)
                {
                    _hoveredPinGlyph = hit;
                    _hoveredPinGlyphItem = hit;
                }
            }

            UpdateScales();
            // Keeps the old highlight so only real changes trigger a repaint and tooltip.
            var prev = _highlightedItem;
            _highlightedItem = null;
            _selectedItem = null;

            // We hit item - set item and preview
            var item = HitTestItems(e.Location);
            if (item != null)
            {
                _highlightedItem = item;
                // Top-level rows are their own selection; nested rows select their parent.
                _selectedItem = item.Parent ?? item;
                // Ctrl+Shift hover -> notify parent to update shared highlighting and repaint all viewports.
                if (e.Modifiers.HasFlag(Keys.Control) && e.Modifiers.HasFlag(Keys.Shift))
                {
                    OnCtrlShiftHover?.Invoke(item);
                }

                // Viewport (DashboardConduit) highlighting
                if (OwnerDashboard != null)
                {
                    // Viewports are redrawn only when the highlighted item actually changes, not
                    // on every move over the same row.
                    var highlightChanged = !ReferenceEquals(OwnerDashboard.HighlightedItem, item);
                    OwnerDashboard.HighlightedItem = item;
                    OwnerDashboard.SelectedItem = _selectedItem;
                    if (_itemBarY.TryGetValue(item, out float rowY))
                    {
                        var windowLoc = Location;
                        // The hover-line anchor is the canvas's right edge at the row's vertical
                        // centre, in screen coordinates, using the row y recorded at the last
                        // paint. It is skipped when the item has no recorded y.
                        OwnerDashboard.EtoHoverLineAnchor = new System.Drawing.Point(
                            windowLoc.X + this._canvas.Width,
                            windowLoc.Y + (int)rowY + _lineHeight / 2);
                    }
                    if (highlightChanged)
                    {
                        RedrawViewports?.Invoke();
                    }
                }
            }
            else if (OwnerDashboard != null && OwnerDashboard.HighlightedItem != null)
            {
                // Moving off every row while the owner still has a highlight resets it and redraws
                // the viewports.
                OwnerDashboard.ResetHighlights();
                RedrawViewports?.Invoke();
            }

            var prevTarget = _highlightedTarget;
            if (_props.ShowTargets)
            {
                // HitTestTarget returns the owning item through its out parameter, or null when no
                // pin is hit.
                _highlightedTarget = HitTestTarget(e.Location, out _highlightedTargetItem);
            }
            else
            {
                _highlightedTarget = null;
                _highlightedTargetItem = null;
            }

            bool targetChanged = prevTarget != _highlightedTarget;
            bool buttonChanged = prevButton != _hoveredButton;

            // A change of row, target or button, or any hover over a pin glyph, repaints the
            // canvas and picks exactly one tooltip; the first matching branch returns.
            if (prev != _highlightedItem || targetChanged || buttonChanged || _hoveredPinGlyph != null)
            {
                _canvas.Invalidate();

                // Prioritise button tooltip over target over item tooltip
                if (_hoveredButton != ButtonHoverState.None)
                {
                    ShowButtonTooltip(_hoveredButton, e.Location);
                    return;
                }
                if (_hoveredPinGlyph != null)
                {
                    _tooltipHeader = "Pin Associated Geometry to viewport";
                    _tooltipBody = _hoveredPinGlyph.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn ? "(Currently pinned)" : "(Click to pin)";
                    ShowTooltipWindow();
                    return;
                }
                if (_highlightedTarget != null)
                {
                    ShowTargetTooltip(_highlightedTarget, _highlightedTargetItem, e.Location);
                    return;
                }
                if (_highlightedItem != null)
                {
                    ShowTooltipWindow();
                    return;
                }
                HideTooltipWindow();
            }

        }

        private void ShowTargetTooltip(DashboardTarget target, DashboardItem item, PointF mousePos)
        {
            // Clears the row highlight while the target tooltip is shown, so the next move sees no
            // previous row.
            _highlightedItem = null;

            // The header is "name: value units", or just "value units" when the target has no
            // name; Trim drops spaces left by empty parts. The tooltip is placed just right of the
            // dashboard at the cursor's height.
            string header = string.IsNullOrEmpty(target.Name)
                ? (target.ValueFormatted + " " + target.Units).Trim()
                : $"{target.Name}: {target.ValueFormatted} {target.Units}".Trim();
            _tooltipHeader = header;
            _tooltipBody = "";

            // Same lazy creation and reuse of the shared tooltip form as the other builders.
            if (_tooltipWindow == null || _tooltipWindow.IsDisposed)
            {
                _tooltipWindow = new Form
                {
                    WindowStyle = WindowStyle.None,
                    Topmost = true,
                    ShowActivated = false,
                    ShowInTaskbar = false,
                    AutoSize = false,
                    Resizable = false,
                    MovableByWindowBackground = false,
                    BackgroundColor = Color.FromArgb(0, 0, 0, 0)  // let the drawable's FillRectangle alpha show
                };
                _tooltipCanvas = new Drawable();
                _tooltipCanvas.Paint += OnTooltipPaint;
                _tooltipWindow.Content = _tooltipCanvas;
            }

            using (var bmp = new Bitmap(1, 1, PixelFormat.Format32bppRgba))
            using (var g = new Graphics(bmp))
            {
                float scale = (float)_props.Scale;
                using (var font = new Font(_props.FontBar ?? "Rubik", Math.Max(6f, 11f * scale * 0.75f)))
                {
                    var size = g.MeasureString(font, header);
                    int tw = (int)(size.Width + 24);
                    int th = (int)(size.Height + 20);
                    _tooltipCanvas.Size = new Size(tw, th);
                    _tooltipWindow.Size = new Size(tw, th);
                    _tooltipWindow.Location = new Point(
                        Location.X + _canvas.Width + TOOLTIP_OFFSET,
                        Location.Y + (int)mousePos.Y);
                    _tooltipCanvas.Invalidate();
                    if (!_tooltipWindow.Visible)
                        _tooltipWindow.Show();
                }
            }
        }

        private void OnCanvasMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the canvas clears row and target hover, the owner's hover-line anchor and
            // the tooltip, and returns the panel to its inactive alpha. If the owner still has a
            // highlight, it is reset and the viewports are redrawn.
            _highlightedItem = null;
            // clear the viewport (DashboardConduit) highlight state too
            if (OwnerDashboard != null)
            {
                OwnerDashboard.EtoHoverLineAnchor = null;
            }
            _isMouseOver = false;    // revert to inactive transparency
            _canvas.Invalidate();

            // hide drop-in target tooltip too
            _highlightedTarget = null;
            _highlightedTargetItem = null;

            HideTooltipWindow();
            _canvas.Invalidate();

            // mouse-leave resets any highlighting and triggers a redraw (the viewport highlight follows _highlightedItem)
            if (OwnerDashboard != null && OwnerDashboard.HighlightedItem != null)
            {
                OwnerDashboard.ResetHighlights();
                // redraw to remove any highlight outline
                RedrawViewports?.Invoke();
            }
        }

        private void OnCanvasMouseUp(object sender, MouseEventArgs e)
        {
            // The flags are captured before being cleared, so the follow-up work runs once per
            // drag.
            bool wasHeightDragging = _heightDragging;
            bool wasDragging = _dragging;
            _dragging = false;
            _heightDragging = false;

            // Recompute final layout once after height drag
            if (wasHeightDragging)
                RefreshDashboard();

            // Ensure window is not moved off-screen due to dragging dashboard window.
            if (wasDragging)
                ClampToScreen();
        }

        private void ClampToScreen()
        {
            // Keeps at least 50 pixels of the window inside the working area of the screen found
            // for it, on each axis. If the lookup fails, the window stays where it is.
            try
            {
                // Find the screen that currently contains most of the window
                var screen = Screen.FromRectangle(new Rectangle(Location, Size));
                if (screen == null) return;

                var work = screen.WorkingArea;
                const int MARGIN = 50;

                // Example with a working area starting at 0 and a 400-wide window at x -380: its
                // right edge at 20 is left of 50, so x becomes 50 - 400 = -350. The right and
                // bottom checks keep the top-left corner at least 50 pixels inside the far edges.
                int x = Location.X;
                int y = Location.Y;
                int w = Size.Width;
                int h = Size.Height;

                // Clamp – keep at least MARGIN px of the window visible
                if (x + w < (int)work.Left + MARGIN)
                    x = (int)work.Left + MARGIN - w;
                if (x > (int)work.Right - MARGIN)
                    x = (int)work.Right - MARGIN;
                if (y + h < (int)work.Top + MARGIN)
                    y = (int)work.Top + MARGIN - h;
                if (y > (int)work.Bottom - MARGIN)
                    y = (int)work.Bottom - MARGIN;

                Location = new Point(x, y);
            }
            catch { }
        }

        private void OnCanvasMouseWheel(object sender, MouseEventArgs e)
        {
            // Only Ctrl plus wheel zooms; a plain wheel event is left unhandled.
            if (!e.Modifiers.HasFlag(Keys.Control))
                return;

            // Each wheel step changes Scale by 0.1, clamped to 0.5..3.0, so 2.95 plus 0.1 becomes
            // 3.0. The new scale is written into the shared properties, and the window is relaid
            // out.
            double delta = e.Delta.Height > 0 ? 0.1 : -0.1;
            _props.Scale = Math.Max(0.5, Math.Min(3.0, _props.Scale + delta));
            RefreshDashboard();
            e.Handled = true;
        }

        private void OnFocusTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Compares the process owning the foreground window with the host. When another
                // process is in front, a visible window is hidden and flagged, along with its
                // tooltip. When the host is in front again, only a window hidden this way is
                // shown. Focus moving between the host's own windows keeps the dashboard visible.
                IntPtr fg = GetForegroundWindow();
                GetWindowThreadProcessId(fg, out uint fgPid);
                bool hostIsActive = (int)fgPid == _hostProcessId;

                if (!hostIsActive && Visible && !_hiddenByFocusLoss)
                {
                    _hiddenByFocusLoss = true;
                    Visible = false;
                    HideTooltipWindow();
                }
                else if (hostIsActive && _hiddenByFocusLoss)
                {
                    _hiddenByFocusLoss = false;
                    Visible = true;
                }
            }
            catch
            {
                /* P/Invoke can fail in edge cases – silently ignore */
            }
        }

        // ----- HIT TESTING -----
        private DashboardItem HitTestItems(PointF pt)
        {
            // Starts from the same origin, column top and column limit as OnPaint, so this walk
            // stays in step with DrawItemMultiColumn. Changing one layout rule without the others
            // makes clicks and hover miss the drawn bars.
            float y = HEADER_HEIGHT + LogoStripHeight;
            float x = WINDOW_MARGIN;
            int currentColumn = 0;

            float columnTop = HEADER_HEIGHT + LogoStripHeight;
            float maxColumnY = _canvas.Height - HEIGHT_GIZMO_HEIGHT - WINDOW_MARGIN;

            return HitTestRecursive(_items, ref x, ref y, 0, pt,
                ref currentColumn, columnTop, maxColumnY);
        }

        private DashboardItem HitTestRecursive(List<DashboardItem> items,
            ref float x, ref float y,
            int indentOffset, PointF pt,
            ref int currentColumn,
            float columnTop, float maxColumnY)
        {
            // Walks rows in draw order with the same column wrap, indent and spacing. A row is hit
            // when the point lies in its full bar box, and for a partitioned bar a hit segment is
            // returned instead of the row. Collapsed children are skipped, and the first hit in
            // draw order wins.
            foreach (var item in items)
            {
                if (item == null) continue;

                if (y + _lineHeight > maxColumnY && currentColumn < _columnCount - 1)
                {
                    currentColumn++;
                    x = WINDOW_MARGIN + currentColumn * (_widthPerColumn + _columnSpacing);
                    y = columnTop;           // <-- reset to top of column
                }

                int barWidth = _widthPerColumn - Math.Abs(indentOffset);
                float barX = x + (indentOffset > 0 ? indentOffset : 0);

                // Hit test current item
                if (pt.X >= barX && pt.X <= barX + barWidth &&
                    pt.Y >= y && pt.Y <= y + _lineHeight)
                {
                    // Stored for tooltip placement before a segment hit can narrow it.
                    _highlightedBarRect = new RectangleF(
                        barX, y, barWidth, _lineHeight);

                    // ── Inner segment hit-test for year-partitioned items ─────
                    if (item is DashboardItemPartitioned partitionedItem
                        && partitionedItem.NestedItems is { Count: > 0 })
                    {
                        var hitSeg = HitTestPartitionedSegment(
                            partitionedItem, _highlightedBarRect, pt, out RectangleF segRect);
                        if (hitSeg != null)
                        {
                            _highlightedBarRect = segRect;
                            return hitSeg;
                        }
                    }
                    return item;
                }

                y += _lineHeight + _padding;

                if (item.ShowChildren)
                {
                    var child = HitTestRecursive(item.Children, ref x, ref y,
                                  indentOffset + _horizontalOffset, pt,
                                  ref currentColumn, columnTop, maxColumnY);
                    if (child != null) return child;
                    if (item.Children.Count > 0)
                        y += (float)(_padding * _props.ExtraPaddingAfterNested);
                }
            }
            return null;
        }

        /// <summary>
        /// Hit-test segments inside a year-partitioned bar.
        /// Returns the clicked nested item and sets <paramref name="segmentRect"/> to its bar rect.
        /// Returns null if not a partitioned item or pt is outside all segments.
        /// </summary>
        private DashboardItem HitTestPartitionedSegment(
            DashboardItemPartitioned partitioned, RectangleF barRect,
            PointF pt, out RectangleF segmentRect)
        {
            segmentRect = RectangleF.Empty;

            // Widths are recomputed exactly as in DrawItem, so segment boundaries match the drawn
            // ones. The point only needs to fall within the bar's full height, not the framed
            // inner height.
            double total = partitioned.NestedItems
                .Where(ni => ni != null).Sum(ni => ni.Value);

            double scaleMax = partitioned.CapMinMax
                ? total
                : (partitioned.MaxValue > 0 ? partitioned.MaxValue : total);
            if (scaleMax <= 0) scaleMax = 1;

            // Inner bar geometry
            int barWidth = (int)barRect.Width;
            float innerX = barRect.X + _frame;
            float innerY = barRect.Y + _frame;
            float innerH = barRect.Height - _frame * 2;
            float cursor = innerX;

            for (int si = 0; si < partitioned.NestedItems.Count; si++)
            {
                var seg = partitioned.NestedItems[si];
                if (seg == null) continue;

                float segW = (float)(seg.Value / scaleMax * (barWidth - _frame * 2));
                if (segW < 1) segW = 1;

                var candidate = new RectangleF(cursor, innerY, segW, innerH);
                // Points in the 1-pixel gap between segments, or right of the last segment, hit no
                // segment, and the caller then returns the whole row.
                if (pt.X >= candidate.X && pt.X <= candidate.Right &&
                    pt.Y >= barRect.Y && pt.Y <= barRect.Bottom)
                {
                    segmentRect = candidate;
                    return seg;           // return the nested item directly
                }

                cursor += segW + 1;       // +1 matches the 1px gap in DrawItem
            }

            return null;
        }


        // Pin-glyph hit-test (objects pinned to viewports)
        // Returns the DashboardItem whose pin-glyph rect contains the given point, or null.
        private DashboardItem HitTestPinGlyphs(PointF pt)
        {
            // Same layout walk as HitTestItems, but it tests each row's pin glyph rectangle
            // instead of its bar. Rows without a glyph are passed over.
            float y = HEADER_HEIGHT + LogoStripHeight;
            float x = WINDOW_MARGIN;
            int currentColumn = 0;
            float columnTop = HEADER_HEIGHT + LogoStripHeight;
            float maxColumnY = _canvas.Height - HEIGHT_GIZMO_HEIGHT - WINDOW_MARGIN;

            return HitTestPinGlyphsRecursive(_items, ref x, ref y, 0, pt,
                ref currentColumn, columnTop, maxColumnY);
        }

        private DashboardItem HitTestPinGlyphsRecursive(List<DashboardItem> items,
            ref float x, ref float y,
            int indentOffset, PointF pt,
            ref int currentColumn,
            float columnTop, float maxColumnY)
        {
            foreach (var item in items)
            {
                if (item == null) continue;

                if (y + _lineHeight > maxColumnY && currentColumn < _columnCount - 1)
                {
                    currentColumn++;
                    x = WINDOW_MARGIN + currentColumn * (_widthPerColumn + _columnSpacing);
                    y = columnTop;
                }

                int barWidth = _widthPerColumn - Math.Abs(indentOffset);
                float barX = x + (indentOffset > 0 ? indentOffset : 0);

                var barRect = new RectangleF(barX, y, barWidth, _lineHeight);
                var glyphRect = GetPinGlyphRect(item, barRect);

                if (glyphRect != null)
                {
                    if (glyphRect.Value.Contains(pt))
                        return item;
                }

                y += _lineHeight + _padding;
                if (item.ShowChildren)
                {
                    var child = HitTestPinGlyphsRecursive(item.Children, ref x, ref y,
                                  indentOffset + _horizontalOffset, pt,
                                  ref currentColumn, columnTop, maxColumnY);
                    if (child != null) return child;
                    if (item.Children.Count > 0)
                        y += (float)(_padding * _props.ExtraPaddingAfterNested);
                }
            }
            return null;
        }


        private DashboardTarget HitTestTarget(PointF pt, out DashboardItem owningItem)
        {
            // Same layout walk again, testing target slabs. Rows are examined only when targets
            // are shown and present, but y advances for every row so later rows stay aligned.
            float y = HEADER_HEIGHT + LogoStripHeight;
            float x = WINDOW_MARGIN;
            int currentColumn = 0;
            float columnTop = HEADER_HEIGHT + LogoStripHeight;
            float maxColumnY = _canvas.Height - HEIGHT_GIZMO_HEIGHT - WINDOW_MARGIN;

            return HitTestTargetRecursive(_items, ref x, ref y, 0, pt,
                ref currentColumn, columnTop, maxColumnY, out owningItem);
        }

        private DashboardTarget HitTestTargetRecursive(List<DashboardItem> items,
            ref float x, ref float y,
            int indentOffset, PointF pt,
            ref int currentColumn,
            float columnTop, float maxColumnY,
            out DashboardItem owningItem)
        {
            // Cleared first so a miss reports no owning item. A hit sets it just before returning
            // the target.
            owningItem = null;

            foreach (var item in items)
            {
                if (item == null) continue;

                // Column wrap (same logic as HitTestRecursive)
                if (y + _lineHeight > maxColumnY && currentColumn < _columnCount - 1)
                {
                    currentColumn++;
                    x = WINDOW_MARGIN + currentColumn * (_widthPerColumn + _columnSpacing);
                    y = columnTop;
                }

                if (_props.ShowTargets && item.Targets.Count > 0)
                {
                    int barWidth = _widthPerColumn - Math.Abs(indentOffset);
                    float barOffsetX = x + (indentOffset > 0 ? indentOffset : 0);
                    var barRect = new RectangleF(barOffsetX, y, barWidth, _lineHeight);

                    foreach (var target in item.Targets)
                    {
                        var tr = GetTargetPinRect(item, target, barRect);
                        // Inflate hit-area slightly so thin slivers are easily hoverable
                        var hitRect = new RectangleF(tr.X - 2, tr.Y - 2, tr.Width + 4, tr.Height + 4);
                        // With the 2-pixel inflation, a 4-pixel slab at x 235 can be hovered from
                        // x 233 to 241.
                        if (hitRect.Contains(pt))
                        {
                            owningItem = item;
                            return target;
                        }
                    }
                }

                y += _lineHeight + _padding;

                if (item.ShowChildren)
                {
                    var child = HitTestTargetRecursive(item.Children, ref x, ref y,
                                    indentOffset + _horizontalOffset, pt,
                                    ref currentColumn, columnTop, maxColumnY,
                                    out owningItem);
                    if (child != null) return child;
                    if (item.Children.Count > 0)
                        y += (float)(_padding * _props.ExtraPaddingAfterNested);
                }
            }

            return null;
        }

        // Update WindowSettings (if settings applied)
        // triggered by DashboardRhinoHook
        public void UpdateWindowSettings(DashboardWindowSettings settings)
        {
            // Null restores the defaults. A repaint is enough, because these settings affect only
            // the panel colours, not the layout.
            _winSettings = settings ?? new DashboardWindowSettings();
            _canvas.Invalidate();
        }


        /// <summary>
        /// The dialog receives the live properties and window settings. The dashboard relays out
        /// only when ShowModal returns true.
        /// </summary>
        private void OpenSettingsDialog()
        {
            var dlg = new DashboardSettingsDialog(_props, _winSettings);
            if (dlg.ShowModal(this))
            {
                RefreshDashboard();
            }
        }

        /// <summary>
        /// Offers PDF, CSV and JSON, suggests the first item's name with .pdf, and dispatches on
        /// the chosen path's lower-cased extension. Null top-level items are filtered out, and any
        /// other extension writes nothing.
        /// </summary>
        private void OpenExportDialog()
        {
            var dlg = new SaveFileDialog();
            dlg.Title = "Export Dashboard";
            dlg.Filters.Add(new FileFilter("PDF (styled)", ".pdf"));
            dlg.Filters.Add(new FileFilter("CSV", ".csv"));
            dlg.Filters.Add(new FileFilter("JSON", ".json"));


            // The default name is set only when the first entry is non-null; otherwise the dialog
            // keeps its own default.
            if (_items.Count > 0 && _items[0] != null)
                dlg.FileName = _items[0].Name + ".pdf";

            if (dlg.ShowDialog(this) != DialogResult.Ok)
                return;

            string path = dlg.FileName;
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();

            switch (ext)
            {
                case ".pdf":
                    DashboardPdfExporter.Export(
                        _items.Where(i => i != null), path, _props);
                    break;
                case ".csv":
                    DashboardExport.Export2CSV(
                        _items.Where(i => i != null), path);
                    break;
                case ".json":
                    DashboardExport.Export2Json(
                        _items.Where(i => i != null), path);
                    break;

                default:
                    return; // unsupported extension
            }
        }

        /// <summary>
        /// Builds menu definitions for the hit item, with the owner dashboard's mouse-callback
        /// component when available, the redraw and refresh callbacks, and Eto mode. An empty
        /// definition list shows no menu; otherwise the rendered menu opens over the canvas.
        /// </summary>
        private void ShowContextMenu(DashboardItem item)
        {
            var owner = OwnerDashboard?.MouseCallback?.Component;
            var defs = DashboardMenuBuilder.Build(
                item,
                owner,
                OwnerDashboard,
                RedrawViewports,
                RefreshDashboard,
                isEtoMode: true);

            if (defs.Count == 0)
                return;

            var menu = EtoMenuRenderer.Render(defs);
            menu.Show(_canvas);
        }

    }
}

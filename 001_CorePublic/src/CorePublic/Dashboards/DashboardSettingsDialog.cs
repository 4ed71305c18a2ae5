/*
 * Shows a modal Eto dialog that edits a DashboardProperties object (bar look) and a
 * DashboardWindowSettings object (panel window look). The constructor copies the current values
 * into controls. While the dialog is open, edits live only in those controls and in the fields
 * _selectedFontIndex and _panelBgColor. OK runs ApplySettings to write them back and sets Result
 * to true; Cancel sets false and writes nothing. The font family is picked in a hand-drawn
 * Drawable that acts as a dropdown: clicks toggle it open and closed, the wheel scrolls it, and
 * paint draws from the shared expanded, scroll and selection state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Eto.Forms;
using Rhino.UI;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Modal settings dialog for dashboard/bar appearance and font.
/// Uses DashboardProperties for bar settings and DashboardWindowSettings for panel settings.
/// </summary>
public class DashboardSettingsDialog : Dialog<bool>
{
    /// <summary>
    /// Bar settings target; it is read in the constructor and written only by ApplySettings, so it
    /// stays as it was until OK is pressed.
    /// </summary>
    private readonly DashboardProperties _props;
    /// <summary>
    /// Panel window settings; when the caller passes none, a new default instance is used so the
    /// sliders still have starting values.
    /// </summary>
    private readonly DashboardWindowSettings _winSettings;

    // Font family combobox
    private readonly Drawable _fontPicker;
    /// <summary>
    /// Index into _fontNames of the chosen family, and the only font state ApplySettings reads;
    /// every reader checks it against the list bounds, since the list can be empty.
    /// </summary>
    private int _selectedFontIndex;
    /// <summary>
    /// Installed family names sorted alphabetically; row i of the expanded picker shows entry
    /// _fontScrollOffset + i.
    /// </summary>
    private readonly List<string> _fontNames;

    // UI controls - bar
    private readonly NumericStepper _fontSize;
    private readonly NumericStepper _barWidth;
    private readonly NumericStepper _scale;
    private readonly Slider _opacity;
    private readonly Label _opacityLabel;
    private readonly NumericStepper _lineHeight;
    private readonly NumericStepper _padding;
    private readonly CheckBox _showTargets;
    private readonly Drawable _colorSwatch;

    // UI controls - panel
    private readonly Slider _activeAlpha;
    private readonly Label _activeAlphaLabel;
    private readonly Slider _inactiveAlpha;
    private readonly Label _inactiveAlphaLabel;
    /// <summary>
    /// Working copy of the panel colour: RGB comes from the colour dialog and alpha from the
    /// active-opacity slider, and each handler keeps the other's part.
    /// </summary>
    private Color _panelBgColor;

    /// <summary>
    /// Index of the family drawn in the top row of the expanded list.
    /// </summary>
    private int _fontScrollOffset;
    /// <summary>
    /// Flipped by each click on the picker; it decides whether paint draws the list or only the
    /// current name, and how a click is read.
    /// </summary>
    private bool _fontPickerExpanded;

    // Font picker: item height for list rows
    private const int FONT_ITEM_HEIGHT = 22;
    private const int FONT_PICKER_COLLAPSED_HEIGHT = 26;
    /// <summary>
    /// The expanded height holds 200 / 22 = 9 full rows (198 px).
    /// </summary>
    private const int FONT_PICKER_EXPANDED_HEIGHT = 200;
    private const float FONT_PREVIEW_SIZE = 12f;

    public DashboardSettingsDialog(DashboardProperties props, DashboardWindowSettings winSettings = null)
    {
        _props = props ?? throw new ArgumentNullException(nameof(props));
        _winSettings = winSettings ?? new DashboardWindowSettings();
        // Color is a struct, so this is a separate copy that can change without touching
        // _winSettings before OK.
        _panelBgColor = _winSettings.PanelBackgroundColor;

        Title = "Dashboard Settings";
        MinimumSize = new Eto.Drawing.Size(380, 460);
        Resizable = false;
        Padding = new Eto.Drawing.Padding(16);

        // Build font list from installed system fonts
        _fontNames = new System.Collections.Generic.List<string>(
            System.Drawing.FontFamily.Families.Select(static f => f.Name).OrderBy(static n => n));

        // The saved family is looked up by exact name; a null FontBar is treated as Rubik.
        string currentFont = props.FontBar ?? "Rubik";
        _selectedFontIndex = _fontNames.IndexOf(currentFont);
        if (_selectedFontIndex < 0)
        {
            // Fallback is the first family whose name starts with Rubik, ignoring case, and
            // otherwise the alphabetically first family. With no installed fonts this leaves 0 on
            // an empty list, which both paint and ApplySettings check for.
            _selectedFontIndex = _fontNames.FindIndex(n => n.StartsWith("Rubik", StringComparison.OrdinalIgnoreCase));
            if (_selectedFontIndex < 0) _selectedFontIndex = 0;
        }

        // Font picker: custom drawn combobox with scroll
        _fontPicker = new Drawable
        {
            Size = new Eto.Drawing.Size(260, FONT_PICKER_COLLAPSED_HEIGHT)
        };
        // The three handlers share _fontPickerExpanded, _fontScrollOffset and _selectedFontIndex:
        // paint only reads them, while the mouse handlers change them and then invalidate.
        _fontPicker.Paint += OnFontPickerPaint;
        _fontPicker.MouseDown += OnFontPickerMouseDown;
        _fontPicker.MouseWheel += OnFontPickerMouseWheel;

        // Numeric inputs
        _fontSize = new NumericStepper { MinValue = 6, MaxValue = 30, Value = props.FontSize, Increment = 1 };
        _barWidth = new NumericStepper { MinValue = 50, MaxValue = 600, Value = props.Width, Increment = 10 };
        _scale = new NumericStepper { MinValue = 0.5, MaxValue = 3.0, Value = props.Scale, Increment = 0.1, DecimalPlaces = 1 };
        // The slider works in whole percent: an opacity of 0.75 starts at 75 and is divided by 100
        // again in ApplySettings, and the int cast drops finer fractions.
        _opacity = new Slider { MinValue = 0, MaxValue = 100, Value = (int)(props.BackgroundOpacity * 100), Orientation = Eto.Forms.Orientation.Horizontal };
        _opacityLabel = new Label { Text = $"{props.BackgroundOpacity:P0}" };
        // The label follows the slider live; P0 shows 0.75 as a whole percentage.
        _opacity.ValueChanged += (s, e) => _opacityLabel.Text = $"{_opacity.Value / 100.0:P0}";
        _lineHeight = new NumericStepper { MinValue = 10, MaxValue = 60, Value = props.LineHeight, Increment = 1 };
        _padding = new NumericStepper { MinValue = 0, MaxValue = 20, Value = props.Padding, Increment = 1 };
        _showTargets = new CheckBox { Text = "Show target indicators", Checked = props.ShowTargets };

        // Color picker: solid swatch button (no alpha, alpha via slider)
        _colorSwatch = new Drawable { Size = new Eto.Drawing.Size(48, 22) };
        _colorSwatch.Paint += (s, e) =>
        {
            // The swatch is drawn with alpha forced to 255, so the RGB stays visible whatever
            // transparency the slider sets.
            var bg = _panelBgColor;
            e.Graphics.FillRectangle(
                Eto.Drawing.Color.FromArgb(bg.R, bg.G, bg.B, 255), 0, 0, 46, 20);
            e.Graphics.DrawRectangle(
                Eto.Drawing.Color.FromArgb(120, 120, 120, 255), 0, 0, 47, 21);
        };
        _colorSwatch.MouseDown += (s, e) =>
        {
            var bg = _panelBgColor;
            // The colour dialog edits a local copy, so dismissing it leaves _panelBgColor
            // untouched.
            if (Dialogs.ShowColorDialog(ref bg))
            {
                // Preserve the current alpha from _panelBgColor
                _panelBgColor = Color.FromArgb(_panelBgColor.A, bg.R, bg.G, bg.B);
                _colorSwatch.Invalidate();
            }
        };

        // Panel active/inactive alpha sliders
        _activeAlpha = new Slider { MinValue = 0, MaxValue = 255, Value = _winSettings.PanelBackgroundColor.A, Orientation = Eto.Forms.Orientation.Horizontal };
        _activeAlphaLabel = new Label { Text = $"{_winSettings.PanelBackgroundColor.A}" };
        // Active opacity is stored straight into the alpha channel of _panelBgColor while keeping
        // its RGB, so one colour carries both choices on OK.
        _activeAlpha.ValueChanged += (s, e) =>
        {
            _panelBgColor = Color.FromArgb(_activeAlpha.Value, _panelBgColor.R, _panelBgColor.G, _panelBgColor.B);
            _activeAlphaLabel.Text = $"{_activeAlpha.Value}";
        };

        // Inactive alpha is kept only in the slider and is read in ApplySettings.
        _inactiveAlpha = new Slider { MinValue = 0, MaxValue = 255, Value = _winSettings.PanelInactiveAlpha, Orientation = Eto.Forms.Orientation.Horizontal };
        _inactiveAlphaLabel = new Label { Text = $"{_winSettings.PanelInactiveAlpha}" };
        _inactiveAlpha.ValueChanged += (s, e) => _inactiveAlphaLabel.Text = $"{_inactiveAlpha.Value}";

        // Buttons
        var okButton = new Button { Text = "OK" };
        okButton.Click += (s, e) =>
        {
            // Settings are written before Close, so the caller sees the updated objects once the
            // dialog returns true.
            ApplySettings();
            Result = true;
            Close();
        };

        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.Click += (s, e) =>
        {
            // Cancel skips ApplySettings, so nothing from this session reaches props or
            // winSettings.
            Result = false;
            Close();
        };

        // These assignments make Enter trigger OK and Escape trigger Cancel.
        DefaultButton = okButton;
        AbortButton = cancelButton;

        // Layout
        var layout = new TableLayout
        {
            Spacing = new Eto.Drawing.Size(8, 6),
            Rows =
            {
                // Bar appearance section
                Row("Font Family", _fontPicker),
                Row("Font Size", _fontSize),
                Row("Bar Width", _barWidth),
                Row("Overall Scale", _scale),
                new TableRow(null, new Label { Text = "Tip: Ctrl+Scroll to scale live", TextColor = Eto.Drawing.Color.FromArgb(140, 140, 140, 255), Font = new Eto.Drawing.Font(Eto.Drawing.SystemFont.Default, 9, Eto.Drawing.FontDecoration.None) }),
                Row("Bg Opacity", new StackLayout
                {
                    Orientation = Eto.Forms.Orientation.Horizontal,
                    Spacing = 6,
                    Items = { new StackLayoutItem(_opacity, expand: true), _opacityLabel }
                }),
                Row("Line Height", _lineHeight),
                Row("Padding", _padding),
                new TableRow(null, _showTargets),

                // Panel settings section
                Row("Panel Background", new StackLayout
                {
                    Orientation = Eto.Forms.Orientation.Horizontal,
                    Spacing = 6,
                    Items = { new StackLayoutItem(_colorSwatch, expand: false) }
                }),
                Row("Active Opacity", new StackLayout
                {
                    Orientation = Eto.Forms.Orientation.Horizontal,
                    Spacing = 6,
                    Items = { new StackLayoutItem(_activeAlpha, expand: true), _activeAlphaLabel }
                }),
                Row("Inactive Opacity", new StackLayout
                {
                    Orientation = Eto.Forms.Orientation.Horizontal,
                    Spacing = 6,
                    Items = { new StackLayoutItem(_inactiveAlpha, expand: true), _inactiveAlphaLabel }
                }),

                null,  // spacer row
                new TableRow(null, new StackLayout
                {
                    Orientation = Eto.Forms.Orientation.Horizontal,
                    Spacing = 8,
                    Items = { okButton, cancelButton }
                })
            }
        };

        Content = layout;
    }

    // -----------------------------------------------------------------
    //  Custom font picker drawing
    // -----------------------------------------------------------------

    private void OnFontPickerPaint(object sender, Eto.Forms.PaintEventArgs e)
    {
        var g = e.Graphics;
        int w = _fontPicker.Width;
        int h = _fontPicker.Height;

        // Border
        g.DrawRectangle(Eto.Drawing.Color.FromArgb(180, 180, 180, 255), 0, 0, w - 1, h - 1);

        if (_fontPickerExpanded)
        {
            // Draw item list with selected item highlighted
            g.FillRectangle(
                Eto.Drawing.Color.FromArgb(255, 255, 255, 255), 1, 1, w - 2, h - 2);

            // Number of rows that fit in the current height; the loop also stops at the end of the
            // list, so near the bottom fewer rows are drawn.
            int visibleItems = h / FONT_ITEM_HEIGHT;
            for (int i = 0; i < visibleItems && (_fontScrollOffset + i) < _fontNames.Count; i++)
            {
                int idx = _fontScrollOffset + i;
                string name = _fontNames[idx];
                float itemY = i * FONT_ITEM_HEIGHT;

                // Only the selected family gets the light blue row background.
                if (idx == _selectedFontIndex)
                {
                    g.FillRectangle(
                        Eto.Drawing.Color.FromArgb(220, 230, 245, 255), 1, itemY, w - 2, FONT_ITEM_HEIGHT);
                }

                // Each row is drawn in its own family; if Eto cannot create that font, the system
                // font is used so the name still shows.
                try
                {
                    using var font = new Eto.Drawing.Font(name, 11, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None);
                    g.DrawText(font, Eto.Drawing.Color.FromArgb(30, 30, 30, 255), 6, itemY + 2, name);
                }
                catch
                {
                    using var fallback = new Eto.Drawing.Font(Eto.Drawing.SystemFont.Default, 11, Eto.Drawing.FontDecoration.None);
                    g.DrawText(fallback, Eto.Drawing.Color.FromArgb(30, 30, 30, 255), 6, itemY + 2, name);
                }
            }

        }
        else
        {
            // Collapsed: show current selection with arrow
            string currentFont = _selectedFontIndex >= 0 && _selectedFontIndex < _fontNames.Count
                ? _fontNames[_selectedFontIndex] : "Rubik";

            // Collapsed view previews the current family at 12 pt, with the same system-font
            // fallback.
            try
            {
                using var font = new Eto.Drawing.Font(currentFont, FONT_PREVIEW_SIZE, Eto.Drawing.FontStyle.None, Eto.Drawing.FontDecoration.None);
                g.DrawText(font, Eto.Drawing.Color.FromArgb(30, 30, 30, 255), 6, 4, currentFont);
            }
            catch
            {
                using var fallback = new Eto.Drawing.Font(Eto.Drawing.SystemFont.Default, FONT_PREVIEW_SIZE);
                g.DrawText(fallback, Eto.Drawing.Color.FromArgb(30, 30, 30, 255), 6, 4, currentFont);
            }

            // Dropdown arrow
            float arrowX = w - 16;
            // The arrow is a small downward triangle centred vertically, 16 px in from the right
            // edge.
            float arrowY = h * 0.5f;
            g.FillPolygon(Eto.Drawing.Color.FromArgb(100, 100, 100, 255), new[]
            {
                new Eto.Drawing.PointF(arrowX, arrowY - 3),
                new Eto.Drawing.PointF(arrowX + 8, arrowY - 3),
                new Eto.Drawing.PointF(arrowX + 4, arrowY + 3)
            });
        }
    }

    private void OnFontPickerMouseDown(object sender, Eto.Forms.MouseEventArgs e)
    {
        if (!_fontPickerExpanded)
        {
            _fontPickerExpanded = true;
            // Opening scrolls so the selection sits in the fourth row when possible: selection 40
            // gives offset 37, and near the top the offset stops at 0.
            _fontScrollOffset = Math.Max(0, _selectedFontIndex - 3);
            // Resizing the Drawable makes the layout give room to the list; closing it restores 26
            // px.
            _fontPicker.Size = new Eto.Drawing.Size(_fontPicker.Width, FONT_PICKER_EXPANDED_HEIGHT);
            _fontPicker.Invalidate();
        }
        else
        {
            // Row from click height: offset 37 and Y = 50 give 37 + 50 / 22 = 39. A click below
            // the last name keeps the old selection but still closes the list.
            int clickedIdx = _fontScrollOffset + (int)(e.Location.Y / FONT_ITEM_HEIGHT);
            if (clickedIdx >= 0 && clickedIdx < _fontNames.Count)
                _selectedFontIndex = clickedIdx;

            _fontPickerExpanded = false;
            _fontPicker.Size = new Eto.Drawing.Size(_fontPicker.Width, FONT_PICKER_COLLAPSED_HEIGHT);
            _fontPicker.Invalidate();
        }
        // Marks the click as consumed so it is not handled further.
        e.Handled = true;
    }

    private void OnFontPickerMouseWheel(object sender, Eto.Forms.MouseEventArgs e)
    {
        if (!_fontPickerExpanded) return;
        // Wheel up moves back two rows; wheel down moves forward two.
        int step = e.Delta.Height > 0 ? -2 : 2;
        // Clamped to the range 0 to Count - 1, so the last name can reach the top row; an empty
        // list gives 0.
        _fontScrollOffset = Math.Max(0, Math.Min(_fontNames.Count - 1, _fontScrollOffset + step));
        _fontPicker.Invalidate();
        e.Handled = true;
    }

    // -----------------------------------------------------------------
    //  Layout helpers
    // -----------------------------------------------------------------

    private static TableRow Row(string label, Control control)
    {
        // Two-cell row: a vertically centred label, then the control in a cell with scaleWidth so
        // that column takes the spare width.
        return new TableRow(
            new TableCell(new Label { Text = label, VerticalAlignment = Eto.Forms.VerticalAlignment.Center }),
            new TableCell(control, scaleWidth: true)
        );
    }

    // -----------------------------------------------------------------
    //  Apply
    // -----------------------------------------------------------------

    private void ApplySettings()
    {
        // Font: set both FontBar and FontDescription to same family from picker
        if (_selectedFontIndex >= 0 && _selectedFontIndex < _fontNames.Count)
        {
            // Bar and description fonts get the same family; an out-of-range index (an empty list)
            // leaves both unchanged.
            _props.FontBar = _fontNames[_selectedFontIndex];
            _props.FontDescription = _fontNames[_selectedFontIndex];
        }

        // Stepper values are doubles; the int cast truncates them, e.g. 12.0 becomes 12.
        _props.FontSize = (int)_fontSize.Value;
        _props.Width = (int)_barWidth.Value;
        _props.Scale = _scale.Value;
        _props.BackgroundOpacity = _opacity.Value / 100.0;
        _props.LineHeight = (int)_lineHeight.Value;
        _props.Padding = (int)_padding.Value;
        // An indeterminate (null) checkbox state counts as false.
        _props.ShowTargets = _showTargets.Checked ?? false;

        // RGB and active alpha travel together in this one colour.
        _winSettings.PanelBackgroundColor = _panelBgColor;
        _winSettings.PanelInactiveAlpha = _inactiveAlpha.Value;
    }
}

/*
 * Holds the layout, font, flag and colour settings for a dashboard, with defaults set in the
 * property initialisers. The parameterless constructor keeps every default. The long constructor
 * takes nullable overrides, treats out-of-range values as missing, and falls back to the current
 * value for each one that is missing. DashboardPdfExporter reads the size, font and ShowTargets
 * values to lay out its bars.
 */
namespace RENLAVIA.CorePublic.Dashboards
{
    using System.Drawing;
    using Setup;

    [System.Serializable]
    public class DashboardProperties
    {
        #region Properties that come from the JSON file
        public string OwnerTag { get; set; } = "";
        public string Name { get; set; } = "";
        public int X { get; set; } = 20;
        public int Y { get; set; } = 30;
        public int Width { get; set; } = 200;
        public double Scale { get; set; } = 1.2;
        public int FontSize { get; set; } = 12;
        /// <summary>
        /// Read-only, and returns the same name as the FontBar initialiser; FontDescriptionDefault
        /// pairs with FontDescription in the same way.
        /// </summary>
        public string FontBarDefault { get { return "Arial Rounded MT Bold"; } }
        public string FontBar { get; set; } = "Arial Rounded MT Bold";
        public string FontDescriptionDefault { get { return "Arial Unicode MS"; } }
        public string FontDescription { get; set; } = "Arial Unicode MS";
        public int Padding { get; set; } = 2;
        public int LineHeight { get; set; } = 17;
        public int HorizontalOffset { get; set; } = 15;
        public bool ShowTargets { get; set; } = true;
        public double BackgroundOpacity { get; set; } = .4;
        public double ExtraPaddingAfterNested { get; set; } = 3.5;
        public bool ShowPinObjects { get; set; } = true;
        public Color BackgroundColor { get; set; } = Color.FromArgb(0, 0, 0, 0); // transparent
        #endregion Properties that come from the JSON file

        #region Values that come straight from DashBoardObject
        /// <summary>
        /// The long constructor fills Frame from its edgeDistance argument.
        /// </summary>
        public int Frame { get; set; }
        public int TextVerticalOffset { get; set; }
        public bool ShowAllViewPorts { get; set; }
        public Color? BackgroundColorOverride { get; set; }
        #endregion

        public override string ToString()
        {
            return ConfigCorePublic.ProjectName + " Dashboard Settings \"" + Name + "\"";
        }

        /// <summary>
        /// An argument replaces a default only when it has a value. Comparisons such as width &lt;
        /// 0 are false for null, so a null passes the checks unchanged and then keeps the default.
        /// </summary>
        public DashboardProperties(string name, int? width, double? scale, int? fontSize, int? padding, int? lineHeight, int? horizontalOffset, int? edgeDistance, int? textVerticalOffset, bool? showAllViewPorts, bool? showTargets, double? backgroundOpacity, double? extraPaddingAfterNested, string fontBar, string fontDescription, bool? showPins, Color? backgroundColorOverride)
        {
            name = string.IsNullOrEmpty(name) ? null : name;
            // Example: width -5 becomes null, so Width stays 200, while width 0 is kept.
            width = width < 0 ? null : width; // we shouldn't ever get negative widths, but if so go with a predefined value
            scale = scale < 0 ? null : scale;
            fontSize = fontSize < 0 ? null : fontSize;
            padding = padding < 0 ? null : padding;
            lineHeight = lineHeight < 0 ? null : lineHeight;
            // Only -1 counts as missing here; other negative offsets, such as -2, are kept.
            horizontalOffset = horizontalOffset == -1 ? null : horizontalOffset;
            edgeDistance = edgeDistance < 0 ? null : edgeDistance;
            // Treating 0 as missing leaves TextVerticalOffset at its default of 0 either way.
            textVerticalOffset = textVerticalOffset == 0 ? null : textVerticalOffset;
            Name = name ?? Name;
            Width = width ?? Width;
            Scale = scale ?? Scale;
            FontSize = fontSize ?? FontSize;
            Padding = padding ?? Padding;
            LineHeight = lineHeight ?? LineHeight;
            HorizontalOffset = horizontalOffset ?? HorizontalOffset;
            Frame = edgeDistance ?? Frame;
            TextVerticalOffset = textVerticalOffset ?? TextVerticalOffset;
            // A null flag becomes true here, so ShowAllViewPorts differs from the parameterless
            // constructor, where it stays false.
            ShowAllViewPorts = showAllViewPorts ?? true;
            ShowTargets = showTargets ?? true;
            BackgroundOpacity = backgroundOpacity ?? BackgroundOpacity;
            ExtraPaddingAfterNested = extraPaddingAfterNested ?? ExtraPaddingAfterNested;
            // Font names are copied as given, so a null replaces the initialiser value.
            FontBar = fontBar;
            FontDescription = fontDescription;
            ShowPinObjects = showPins ?? true;
            BackgroundColorOverride = backgroundColorOverride;
        }

        public DashboardProperties() { }
    }
}

/*
 * Represents one labelled value bar in an on-screen dashboard; items form a tree through Parent
 * and Children and can carry Rhino geometry, target markers and Grasshopper serialization. Screen
 * drawing starts at DrawItem, which advances a shared anchor and the owning Dashboard's layout
 * counters, draws the bar, text, targets, pin mark and expand cross, then recurses into expanded
 * children. The rectangles recorded while drawing are what Contains, ContainsPin and
 * GetHighlightedTarget later test against. DrawItem3d repeats the walk downward in world Y,
 * collecting plane surfaces and text entities that BakeLegend adds to the document.
 * DrawRhinoGeometries previews associated geometry to a chosen nesting depth, BakeRhinoGeometries
 * bakes it, and FromAnother, Duplicate, Write and Read copy or persist the tree.
 */
using GH_IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

// Ignore Spelling: Grasshopper

namespace RENLAVIA.CorePublic.Dashboards
{
    [System.Serializable]
    public partial class DashboardItem : IGH_Goo, GH_ISerializable
    {
        // Data
        public string Name { get; set; }
        public string Description { get; set; } = "";
        public double Value { get; set; }
        /// <summary>
        /// Recomputed on every read from Value and Digits, so it follows the current value; the
        /// number format itself comes from StringHelper.
        /// </summary>
        public string ValueFormatted => StringHelper.GetFormattedValue(Value, Digits);
        public bool ShowValueInName { get; set; } = false;
        /// <summary>
        /// When true, DrawBar and DrawBar3d clamp the fill fraction to at most 1, so a Value above
        /// MaxValue draws a full bar instead of running past the column; there is no matching clamp
        /// at the low end, so a Value below MinValue gives a negative fraction.
        /// </summary>
        public bool CapMinMax { get; set; } = true;
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public System.Drawing.Color Color { get; set; }
        /// <summary>
        /// Number of decimals passed to StringHelper for the value text, the bar label and the 3d
        /// target labels; defaults to one.
        /// </summary>
        public int Digits { get; set; } = 1;
        public string Units { get; set; } = string.Empty;
        public string PreUnits { get; set; } = string.Empty;
        /// <summary>
        /// Each new instance gets a fresh GUID string. Read replaces it only when the stored data
        /// has an id entry, and FromAnother does not copy it, so copies get their own id.
        /// </summary>
        public string ID { get; set; } = System.Guid.NewGuid().ToString();

        [JsonIgnore]
        public DashboardProperties DefaultProperties { get; set; }
        /// <summary>
        /// True when the constructor received an explicit colour; otherwise it is set by Read, and
        /// Write stores it so the flag survives a save.
        /// </summary>
        public bool m_hasColorSet = false;
        /// <summary>
        /// Cached world-space box of AssociatedGeometry, rebuilt from scratch by UpdateBoundingBox;
        /// DrawLine and ZoomToRhinoGeometries call that first and read the value only when it
        /// returns true.
        /// </summary>
        public BoundingBox? Boundingbox;
        [JsonIgnore]
        public System.Drawing.Color TextColor { get; set; }

        private List<DashboardTarget> targets = new List<DashboardTarget>();
        public List<DashboardTarget> Targets
        {
            get => targets;
            // Assigning a list re-parents every target in it to this item, so targets read from
            // JSON or duplicated in FromAnother point back at their owner.
            set
            {
                targets = value;
                foreach (var tg in targets)
                    tg.Parent = this;
            }
        }

        // Rhino specific
        [JsonIgnore]
        public List<Guid> RhinoGuids { get; set; } = new List<Guid>();
        [JsonIgnore]
        public List<Guid> NoDrawGuids { get; set; } = new List<Guid>();
        [JsonIgnore]
        public List<IGH_GeometricGoo> AssociatedGeometry { get; set; } = new List<IGH_GeometricGoo>();

        [System.Obsolete("Add a Dashboard3dText item to AssociatedGeometry instead!")]
        public List<(Rhino.Display.Text3d, System.Drawing.Color)> PreviewText3d { get; set; } = new List<(Rhino.Display.Text3d, System.Drawing.Color)>();

        [JsonIgnore]
        public DashboardItem Parent { get; set; }
        [JsonIgnore]
        private readonly RecurringTimerHelper flashingTimer = new RecurringTimerHelper(300, 4);
        [JsonIgnore]
        public bool Draw3dOnlyWhenExpanded { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }
        private bool showChildren = true;
        [JsonIgnore]
        public virtual bool ShowChildren
        {
            get => showChildren;
            set
            {
                // A change is applied only when the value differs and the flashing timer does not
                // report an active loop; when applied, OnCollapseExpand fires with this item,
                // otherwise the assignment is dropped without notice.
                if (value != showChildren && !flashingTimer.IsInFlashingLoop(700, 4))
                {
                    showChildren = value;
                    OnCollapseExpand?.Invoke(this, new DashboardItemEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Sets the flag without the timer check and without raising OnCollapseExpand; the
        /// parameterised constructor uses it so building an item never fires the event.
        /// </summary>
        public void SetShowChildrenDirect(bool value)
        {
            if (value != showChildren)
                showChildren = value;
        }

        [JsonIgnore]
        public DashboardItem.PinPreviewMode PinnedPreview { get; set; }
        [JsonIgnore]
        public bool PinnedMouseOver { get; set; } = false;
        [JsonIgnore]
        public bool ShowMouseOverLine { get; set; } = true;
        [JsonIgnore]
        public string PreferredBakeLayer { get; set; } = null;
        public string StableKey { get; set; } = null;
        // defines the depth to which nested geometries are drawn (preview mode)
        // -1: all, 0: only this item, 1: first level, 2: second level, etc.
        [JsonIgnore]
        public int PreviewNestedGeometriesDepth { get; set; }


        // these properties are used to store the rectangles which represent the items in the dashboard for drawing and hit testing
        [JsonIgnore]
        protected static readonly System.Drawing.Rectangle DefaultRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Hit zone of the pin marker, written by DrawPinnedMark and tested by Contains and
        /// ContainsPin; it starts empty, and ResetHitRectangle does not clear it, so it keeps the
        /// last drawn position until the mark is drawn again.
        /// </summary>
        [JsonIgnore]
        protected System.Drawing.Rectangle pinObjectRectangle { get; set; } = System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Hit zone of the whole bar, rewritten by DrawBackgroundRectangle on every screen draw
        /// (and by DrawBackgroundRectangle3d when baking) and set to a zero rectangle by
        /// ResetHitRectangle.
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Rectangle Rectangle { get; set; }
        /// <summary>
        /// Created empty by the default constructor; the parameterised constructor chains to it, so
        /// both paths start with a usable dictionary.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, DashboardItem.DashboardEventHandler> RightClickMenuItems { get; set; }


        public DashboardItem()
        {
            // default constructor
            RightClickMenuItems = new Dictionary<string, DashboardEventHandler>();
        }

        // values left null keep their defaults; a given colour counts as set
        public DashboardItem(string name, string description = null, double? minValue = null, double? maxValue = null, double? value = null,
                             bool? showChildren = null, System.Drawing.Color? color = null, System.Drawing.Color? textColor = null,
                             int? priority = null, string units = null, int? digits = null, DashboardItem parent = null,
                             string preUnits = null, List<Guid> guids = null, double? meshTransparency = null,
                             List<IGH_GeometricGoo> associatedGeometry = null, List<DashboardTarget> targets = null) : this()
        {
            // Most nullable arguments fall back to the current property value, but MaxValue falls
            // back to 100. Example: new DashboardItem("A", value: 40) gives MinValue 0, MaxValue
            // 100 and Value 40, so DrawBar fills 40% of the column.
            Name = name;
            Description = description ?? Description;
            MinValue = minValue ?? MinValue;
            MaxValue = maxValue ?? 100;
            Value = value ?? Value;
            // Uses the direct setter so no collapse event fires while the item is still being
            // built.
            SetShowChildrenDirect(showChildren ?? ShowChildren);
            Color = color ?? Color;
            m_hasColorSet = color.HasValue;
            // Text defaults to black; in DrawBarText a non-white colour whose R+G+B is at most 315
            // draws only the main text without shadow copies.
            TextColor = textColor ?? System.Drawing.Color.Black;
            Priority = priority ?? Priority;
            Units = units ?? Units;
            Digits = digits ?? Digits;
            PreUnits = preUnits ?? PreUnits;
            RhinoGuids = guids ?? RhinoGuids;
            // Stored as given, including null; DrawRhinoGeometries then falls back to a
            // transparency of 0.3.
            MeshTransparencyOverride = meshTransparency;
            AssociatedGeometry = associatedGeometry ?? AssociatedGeometry;
            Targets = targets ?? Targets;
            // The item appends itself to the parent's Children and takes a depth one greater than
            // the parent's. Without a parent it stays at depth 0 and belongs to no list until
            // added elsewhere.
            if (parent != null)
            {
                Parent = parent;
                parent.Children.Add(this);
                NestedDepth = parent.NestedDepth + 1;
            }
        }

        /// <summary>
        /// Only the OwnerDashboard setter assigns this field; GetOwner returns it unchanged, so it
        /// stays null until some caller sets it.
        /// </summary>
        private Dashboard ownerDashboard;

        public class DashboardItemEventArgs : System.EventArgs
        {
            public DashboardItem Item { get; set; }

            public DashboardItemEventArgs(DashboardItem item)
            {
                Item = item;
            }
        }

        /// <summary>
        /// Pin state for the 3d preview. Within this class only AlwaysOn is compared (pin mark
        /// colour and HasNestedPins); OnWhenNoChildrenActive is only assigned, by
        /// SetPinningDynamic.
        /// </summary>
        public enum PinPreviewMode
        {
            Off = 0,
            AlwaysOn = 1,
            OnWhenNoChildrenActive = 2,
        }

        // Optional function to call when the user clicks the collapse/expand button
        public delegate void DashboardEventHandler(object sender, DashboardItemEventArgs e);
        /// <summary>
        /// Raised by the ShowChildren setter only when the new value passes its checks;
        /// SetShowChildrenDirect never raises it.
        /// </summary>
        public event DashboardEventHandler OnCollapseExpand;

        /// <summary>
        /// Nested items in draw order; the drawing, preview and bake walks follow list order, and
        /// most of them skip null entries.
        /// </summary>
        public List<DashboardItem> Children { get; set; } = new List<DashboardItem>();

        [JsonIgnore]
        public Dashboard OwnerDashboard
        {
            get => GetOwner();
            set => ownerDashboard = value;
        }
        [JsonIgnore]
        public Grasshopper.Kernel.IGH_Component Component { get; set; } = null;
        /// <summary>
        /// Nesting level: 0 for top-level items and the parent's depth plus one when linked through
        /// the constructor, FromAnother or Read. GetSiblings treats depth 0 as the sign that
        /// siblings live in the owner dashboard's item list.
        /// </summary>
        [JsonIgnore]
        public int NestedDepth { get; set; } = 0;
        /// <summary>
        /// When set, replaces the default 0.3 transparency of the preview material; FromAnother
        /// also uses a new value to rewrite mesh vertex alphas.
        /// </summary>
        [JsonIgnore]
        public double? MeshTransparencyOverride { get; set; } = null;

        // constants
        private const int PIN_MARK_SPACER = 3;
        private const int PIN_MARK_DIM = 6;

        /////////////////////////////////////////////////////////////////////////////////////////////////

        public override string ToString()
        {
            return $"Contoso DashboardItem: {Name}, {ValueFormatted} {Units}";
        }

        /////////////////////////////////////////////////////////////////////////////////////////////////

        // drawing methods for regular (non-3d) drawing
        /////////////////////////////////////////////////////////////////////////////////////////////////

        public virtual void DrawItem(ref Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset = 0)
        {
            // check if we are not beyond the screen height, if so skip
            if (dashboard.drawnItemsOnTheScreenCounter++ >= dashboard.MaxItems || anchor.Y + dashboard._lineHeight + dashboard._padding >= (Rhino.RhinoDoc.ActiveDoc.Views.ActiveView?.ScreenRectangle.Height ?? 1000) - 30)
            {
                // move to the next column
                anchor.X += dashboard._widthPerColumn + dashboard.ColumnSpacing;
                // Column wrap is taken when the on-screen counter, read before its increment, is
                // already at MaxItems or more, or when this row's bottom would reach within 30
                // pixels of the active view's height (1000 if there is no view). The anchor then
                // moves right by one column width plus spacing and back to the first row under the
                // dashboard's Y, and the dashboard height is not grown.
                anchor.Y = dashboard.Y + dashboard._lineHeight + dashboard._padding;
                dashboard.columnCount++;
            }
            else
            {
                // Normal case: advance one row of line height plus padding, e.g. 20 + 4 moves the
                // anchor and grows the dashboard height by 24 pixels. The anchor is passed by ref,
                // so siblings and children drawn after this item continue from here.
                dashboard._height += dashboard._lineHeight + dashboard._padding;
                anchor.Y += dashboard._lineHeight + dashboard._padding;
            }

            // check if the mouse is over the item
            bool isActiveViewport = dp.Viewport.Name == dashboard.MouseCallback.HoverViewportName;
            bool isItemSelected = dashboard.SelectedItem == this && isActiveViewport;

            // set the color to light when selected
            int lightScale = 40;
            // Selected bars are shifted by 40 per channel with alpha 230: very light colours (all
            // channels above 235) darken, others lighten, clamped to 0..255. Example: (250, 240,
            // 245) becomes (210, 200, 205), while (100, 50, 0) becomes (140, 90, 40).
            var backgroundColor = isItemSelected
                ? System.Drawing.Color.FromArgb(230,
                    Color.R > 255 - lightScale + 20 && Color.G > 255 - lightScale + 20 && Color.B > 255 - lightScale + 20
                        ? System.Math.Max(0, Color.R - lightScale)
                        : System.Math.Min(255, Color.R + lightScale),
                    Color.R > 255 - lightScale + 20 && Color.G > 255 - lightScale + 20 && Color.B > 255 - lightScale + 20
                        ? System.Math.Max(0, Color.G - lightScale)
                        : System.Math.Min(255, Color.G + lightScale),
                    Color.R > 255 - lightScale + 20 && Color.G > 255 - lightScale + 20 && Color.B > 255 - lightScale + 20
                        ? System.Math.Max(0, Color.B - lightScale)
                        : System.Math.Min(255, Color.B + lightScale))
                : Color;


            // draw the bar itself, and the text
            DrawBar(anchor, dashboard, dp, indentOffset, backgroundColor);
            // Text is drawn after the bar so it sits on top of the fill, and the target markers
            // and pin mark follow after the text.
            DrawBarText(anchor, dashboard, dp, indentOffset);
            DrawTargets(anchor, dashboard, dp, indentOffset);
            DrawPinnedMark(anchor, dashboard, dp, indentOffset);

            // draw the expand cross
            DrawExpandCross(anchor, dashboard, dp, indentOffset, isActiveViewport, isItemSelected);

            // Children are drawn only when expanded, each indented HorizontalOffset further than
            // this item and sharing the same anchor, so they appear directly below it.
            if (ShowChildren)
            {
                // go over all children
                foreach (DashboardItem child in Children)
                {
                    if (child != null)
                        child.DrawItem(ref anchor, dashboard, dp, indentOffset + dashboard.HorizontalOffset);
                }

                // adjust Y axis, if children were drawn
                if (Children.Count > 0)
                {
                    // After a nested group an extra gap of padding times ExtraPaddingAfterNested
                    // is added; the cast truncates, so padding 4 with factor 0.5 adds 2 pixels.
                    var xtraPadding = (int)(dashboard._padding * dashboard.ExtraPaddingAfterNested);
                    anchor.Y += xtraPadding;
                    dashboard._height += xtraPadding;
                }
            }
            else
            {
                //reset hitzones of the children if not drawn (they could still have old hitzones that overlap)
                foreach (var child in Children)
                    child?.ResetHitRectangle();
            }

        }

        /// <summary>
        /// Bakes this item and its expanded children as a flat legend: DrawItem3d collects surfaces
        /// and text from a (0,0) anchor, each piece gets its own material and the legend layer,
        /// everything is moved to the chosen origin, added, scaled to 30% about that origin and
        /// grouped. All additions sit in one undo record, which is also closed when the point
        /// prompt is cancelled.
        /// </summary>
        public void BakeLegend(Dashboard ownerDashboard = null, bool PromptForOrigin = false)
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;

            if (doc is null)
                return;

            var undoRecord = doc.BeginUndoRecord("Baking Legend " + this.Name);
            RhinoDoc.ActiveDoc.Objects.UnselectAll();

            Point2d anchor = new Point2d(0, 0);

            var geometries = new List<(Rhino.Geometry.GeometryBase, Rhino.DocObjects.ObjectAttributes)>();
            // Check if owner dashboard is valid
            ownerDashboard = ownerDashboard ?? this.OwnerDashboard;
            // A dashboard supplies line height, padding, fonts and column width; a fresh one with
            // default properties is used when none is passed or attached.
            if (ownerDashboard == null)
            {
                ownerDashboard = new Dashboard();
                ownerDashboard.ImportProperties(new DashboardProperties());
            }

            // prompt user for preferred plotting origin, default 0,0,0
            Point3d plottingOrigin = new Point3d(0, 0, 0);
            if (PromptForOrigin)
            {
                var gp = new Rhino.Input.Custom.GetPoint();
                gp.SetCommandPrompt("set a pt...");
                gp.AcceptNothing(false);
                // Cancelling or any non-point result closes the undo record before returning, so
                // nothing is added.
                if (gp.Get() != Rhino.Input.GetResult.Point)
                {
                    doc.EndUndoRecord(undoRecord);
                    return;
                }
                plottingOrigin = gp.Point();
            }

            var bakedGuids = new List<Guid>();

            // give the legend target layer color green
            LayerHelper.GetOrCreateLayerByFullName("EP_Model_Outputs::Legends", out int targetLayer, System.Drawing.Color.DarkGreen);

            // Scales are refreshed before DrawItem3d reads the dashboard's layout fields.
            ownerDashboard.UpdateScales();
            DrawItem3d(ref anchor, ownerDashboard, geometries, 0);

            foreach (var (geo, attr) in geometries)
            {
                // create rendermaterial from this color
                var mat = new Rhino.DocObjects.Material()
                {
                    DiffuseColor = attr.ObjectColor
                };
                // Transparency comes from this item's own colour alpha, not from the piece's
                // colour: alpha 255 gives 0 and alpha 128 gives about 0.5, for every baked piece
                // including text.
                mat.Transparency = 1 - (Color.A / 255.0); // set transparency based on alpha value
                mat.Shine = 0;
                mat.Name = "LegendMaterial";
                var renderMaterial = mat.RenderMaterial;

                attr.LayerIndex = targetLayer;

                doc.RenderMaterials.Add(renderMaterial);
                attr.RenderMaterial = renderMaterial; // assign render material to attributes


                // Geometry is built around the world origin, so translating by the picked point's
                // coordinates moves it there.
                geo.Translate(new Vector3d(plottingOrigin.X, plottingOrigin.Y, plottingOrigin.Z));

                bakedGuids.Add(doc.Objects.Add(geo, attr));

                // if this is a right aligned text entity, we need to fix the alignment and those dont persist ... so just translate it.
                if (geo is TextEntity text && text.TextHorizontalAlignment == TextHorizontalAlignment.Right)
                {
                    // Right-aligned text is adjusted after it exists in the document: its corners
                    // are measured in the active viewport, it is switched to left alignment, and
                    // it is moved by the vector from its second corner to its first.
                    var guid = bakedGuids[^1];
                    var lastGeo = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                    if (lastGeo is null) continue;
                    if (lastGeo is TextObject txtObj)
                    {
                        // needs to be changed to left align because 
                        // only the left-align option actually moves the text as it should to the location
                        // I also dont know why these things need to be changed post-creation
                        // but it works fine
                        var bounds = txtObj.GetTextCorners(RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport);
                        txtObj.TextGeometry.TextHorizontalAlignment = TextHorizontalAlignment.Left;
                        var transl = new Vector3d(bounds[0] - bounds[1]);
                        txtObj.Geometry.Translate(transl);
                        txtObj.CommitChanges();
                    }
                }

                // Each baked object is selected as it is added, so the whole legend ends up
                // selected.
                RhinoDoc.ActiveDoc.Objects.Find(bakedGuids[bakedGuids.Count - 1])?.Select(true);
            }

            // Scale the output down to 30%
            var scaleXform = Transform.Scale(plottingOrigin, 0.3);

            // Scaling about the plotting origin keeps the legend anchored at the picked point;
            // text objects also get their text height multiplied by 0.3 after the transform is
            // committed.
            foreach (var guid in bakedGuids)
            {
                var bakedLegendLine = RhinoDoc.ActiveDoc.Objects.FindId(guid);
                if (bakedLegendLine is null) continue;
                bakedLegendLine.Geometry.Transform(scaleXform);
                bakedLegendLine.CommitChanges();
                if (bakedLegendLine is TextObject text)
                {
                    var txt = text.TextGeometry;
                    txt.TextHeight = txt.TextHeight * 0.3;
                    text.CommitChanges();
                }
            }

            // Every baked piece goes into one group, and closing the undo record makes the whole
            // legend a single undo step.
            doc.Groups.Add("JustBaked", bakedGuids);
            doc.EndUndoRecord(undoRecord);
        }

        /// <summary>
        /// Draws the pin square only when the dashboard shows pins and this item or a descendant
        /// has geometry. Solid dark green (alpha 200) means this item is AlwaysOn with its own
        /// geometry, semi-transparent dark green (alpha 120) means a descendant with geometry is
        /// AlwaysOn, grey means geometry exists but nothing is pinned; mouse-over switches to the
        /// lighter variant.
        /// </summary>
        protected virtual void DrawPinnedMark(in Point2d anchor, Dashboard dashboard, DisplayPipeline dp, in int indentOffset)
        {
            if (!dashboard.ShowPinObjects)
                return;

            // only show if we have associated geometry. otherwise, the mark serves no purpose and is quite confusing
            if (AssociatedGeometry == null || (AssociatedGeometry.Count == 0 && Children.Count == 0))
                return;

            System.Drawing.Color pinColor;

            if (PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn && AssociatedGeometry?.Count > 0)
                // self pinned has a solid dark green color
                pinColor = System.Drawing.Color.FromArgb(200, PinnedMouseOver ? System.Drawing.Color.Green : System.Drawing.Color.DarkGreen);
            else if (GetAll(true).Any(i => i.AssociatedGeometry?.Count > 0 && i.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn))
                // nested pinned has a semi-transparent dark green color
                pinColor = System.Drawing.Color.FromArgb(120, PinnedMouseOver ? System.Drawing.Color.Green : System.Drawing.Color.DarkGreen);
            else if (AssociatedGeometry?.Count > 0 || GetAll(true).Any(i => i.AssociatedGeometry?.Count > 0))
                // normal pinned just contains gray (1 or more items, with associated geometry)
                pinColor = System.Drawing.Color.FromArgb(120, PinnedMouseOver ? System.Drawing.Color.LightGray : System.Drawing.Color.Gray);
            else
                return;

            // draw a little marker on the right side of the bar (not using an svg since its one element)
            var fullWidth = dashboard._widthPerColumn - System.Math.Abs(indentOffset);

            // The mark sits right of the bar end: x = anchor.X + positive indent + (column width −
            // |indent|) + 3, vertically centred in the line. Example: anchor.X 10, indent 20 and
            // column 200 give 10 + 20 + 180 + 3 = 213.
            pinObjectRectangle = new System.Drawing.Rectangle((int)(anchor.X + (indentOffset > 0 ? indentOffset : 0)) + fullWidth + PIN_MARK_SPACER,
                                                    (int)(anchor.Y + (dashboard._lineHeight - PIN_MARK_DIM) * 0.5), PIN_MARK_DIM, PIN_MARK_DIM);

            dp.Draw2dRectangle(pinObjectRectangle, System.Drawing.Color.Black, 0, pinColor);
        }

        /// <summary>
        /// Draws the dark background across the full indented width, then the coloured fill whose
        /// width is the value's fraction of MinValue..MaxValue, inset by the frame on every side,
        /// and extends the dashboard's MaxDrawnX and MaxDrawnY around the drawn bars.
        /// </summary>
        public virtual void DrawBar(Point2d anchor, Dashboard dashboard, DisplayPipeline dp,
                                    int indentOffset, System.Drawing.Color foregroundColor)
        {
            // rendering offset which moves the entire bar to the right or left depending on the offset
            var fullWidth = dashboard._widthPerColumn - System.Math.Abs(indentOffset);

            // draw a background rectangle
            DrawBackgroundRectangle(anchor, dashboard, dp, indentOffset, foregroundColor, fullWidth);

            // draw the foreground rectangle width percentage equal to the normalized value
            var normalizedValue = (Value - MinValue) / (MaxValue - MinValue);
            // Cap min and max at 100% ... if I should
            normalizedValue = CapMinMax ? (normalizedValue > 1 ? 1 : normalizedValue) : normalizedValue;
            // if all three are zero, it doesnt matter what we do
            if (Value is 0 && MaxValue is 0 && MinValue is 0)
                normalizedValue = 1;
            // Example: Min 0, Max 200, Value 50 and full width 180 with frame 2 give fraction
            // 0.25, bar width 45 and a fill 41 pixels wide. With all three values zero the
            // fraction would be 0/0, so it is forced to 1 and the bar is full.
            var barWidth = (int)(fullWidth * normalizedValue);
            var rectangle = new System.Drawing.Rectangle((int)(anchor.X + (indentOffset > 0 ? indentOffset : 0) + dashboard._frame),
                                    (int)anchor.Y + dashboard._frame,
                                    barWidth - (dashboard._frame * 2),
                                    dashboard._lineHeight - (dashboard._frame * 2));

            dp.Draw2dRectangle(rectangle, System.Drawing.Color.Black, 0, foregroundColor);

            // Keep track of max drawn x and y to make sure we can establish a bounding box around it
            if (dashboard.MaxDrawnX < anchor.X + dashboard._widthPerColumn)
                dashboard.MaxDrawnX = (int)anchor.X + dashboard._widthPerColumn;

            // MaxDrawnX uses the full column width regardless of fill, while MaxDrawnY uses the
            // bottom of the fill rectangle.
            if (dashboard.MaxDrawnY < rectangle.Bottom)
                dashboard.MaxDrawnY = rectangle.Bottom;

        }

        /// <summary>
        /// When ShowTargets is on, places a marker for each target at its value's fraction along
        /// the bar, stores that rectangle on the target for GetHighlightedTarget, and colours it
        /// green when Value has reached the target or red otherwise, brighter when it is the
        /// dashboard's highlighted target. The x offset is capped at the column width.
        /// </summary>
        public virtual void DrawTargets(Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset)
        {

            // rendering offset which moves the entire bar to the right or left depending on the offset
            var fullWidth = System.Math.Max(0, dashboard._widthPerColumn - System.Math.Abs(indentOffset));

            // draw small boxes for each targets position on top
            if (dashboard.ShowTargets)
                foreach (var target in Targets)
                {
                    // the target rectangle has its own hitzone
                    var normalizedPosition = (target.Value - MinValue) / (MaxValue - MinValue);
                    var barWidth = (int)(fullWidth * normalizedPosition);

                    // The marker is 5 pixels times the dashboard scale wide and one line plus
                    // padding tall, starting half a padding above the bar so it overhangs both
                    // edges. Example: Min 0, Max 100, target 75 and full width 200 give an offset
                    // of 150 pixels.
                    target.Rectangle = new System.Drawing.Rectangle(
                        (int)(anchor.X + System.Math.Min(dashboard._widthPerColumn, (indentOffset > 0 ? indentOffset : 0) +
                            barWidth)),
                        (int)anchor.Y - (dashboard._padding / 2),
                        (int)(5 * dashboard.Scale),
                        dashboard._lineHeight + dashboard._padding);

                    dp.Draw2dRectangle(target.Rectangle,
                        System.Drawing.Color.Black, 0, Value >= target.Value ?
                            (dashboard.HighlightedTarget == target ? System.Drawing.Color.FromArgb(250, 20, 150, 20) : System.Drawing.Color.FromArgb(210, 10, 100, 10))
                            : (dashboard.HighlightedTarget == target ? System.Drawing.Color.FromArgb(250, 220, 0, 0) : System.Drawing.Color.FromArgb(210, 150, 0, 0)));
                }
        }

        // draw the name inside the bar and, if enabled, the value on its right side
        public virtual void DrawBarText(Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset)
        {
            // Check if we have to contrast check for the background or foreground
            // get the contrast color
            int offsetX = dashboard._frame;
            // Text is drawn several times from contrastStartIndex on: four offset copies in
            // translucent black act as a shadow and the last entry is the real text. White text
            // starts at index 3 (one shadow at +1,+1), text with R+G+B up to 315 starts at 4 (no
            // shadow), other colours start at 0. Example: text colour (100, 100, 100) sums to 300,
            // so only the text is drawn.
            var contrastColor1 = System.Drawing.Color.FromArgb(100, System.Drawing.Color.Black);
            var contrastColorList = new System.Drawing.Color[] { contrastColor1, contrastColor1, contrastColor1, contrastColor1, TextColor };
            int[] contrastCheckOffsetX = { -1, 1, -1, 1, 0 };
            int[] contrastCheckOffsetY = { 1, -1, -1, 1, 0 }; // consider moving this to 3 instead of 4 and using simplified checks for low bright lights
            var contrastStartIndex = TextColor == System.Drawing.Color.White ? 3 : (TextColor.R + TextColor.G + TextColor.B <= 315 ? 4 : 0);

            // draw black or white text inside the bar
            int lineAnchorY = (int)((dashboard._lineHeight * 0.5) - (dashboard._fontSize * 0.5));

            // Check the measured size of the text to adjust the size of the text if needed
            // Do this before any text is drawn
            var measuredText = dp.Measure2dText(this.Name, new Point2d(0, 0), false, 0, dashboard._fontSize, dashboard.FontBar);
            // The name is measured first because its width feeds the shrink factor in both
            // branches below.
            var measuredNameWidth = measuredText.Width;

            // Check if value is shown in the name
            double sizeScale;
            if (ShowValueInName)
            {
                string shownValue = ShowValueInName
                    ? $"{this.PreUnits} {StringHelper.GetFormattedValue(this.Value, this.Digits)} {Units}"
                    : string.Empty;
                // Measure the width of the description to determine the sizes of the text as to not draw outside the bar
                measuredText = dp.Measure2dText(shownValue, new Point2d(0, 0), false, 0, dashboard._fontSize, dashboard.FontBar);
                // Name and value share one shrink factor: column width divided by name width plus
                // value width plus 30, capped at 1. Example: column 200, name 150 and value 80
                // give 200/260 ≈ 0.77, so a 12-point font draws at 9.
                var measuredValueWidth = measuredText.Width;


                // Make scaling factor for the text sizes based on their measured width
                sizeScale = Math.Min(1, (double)dashboard._widthPerColumn / (measuredValueWidth + measuredNameWidth + 30));
                // draw the bar value
                for (int i = contrastStartIndex; i < contrastColorList.Length; i++)
                {
                    // The value is right-aligned by hand: its scaled width is subtracted from the
                    // column's right edge. Only indents below -1 move it, pushing it right by
                    // their size; positive indents leave it at the column end.
                    dp.Draw2dText(shownValue, contrastColorList[i],
                     anchor + new Point2d(
                         ((contrastCheckOffsetX[i] - 3) + offsetX - measuredValueWidth * sizeScale) + dashboard._widthPerColumn - (indentOffset < -1 ? indentOffset : 0),
                         (lineAnchorY + 2 + dashboard._textVerticalOffset + contrastCheckOffsetY[i])),
                     false, (int)(dashboard._fontSize * sizeScale), dashboard.FontBar);
                }
            }
            else
            {
                // If not shown just use the scale for the name itself
                sizeScale = Math.Min(1, (double)dashboard._widthPerColumn / (measuredNameWidth + 30));
            }

            // draw the bar text name
            // draw the regular text inside the bar

            for (int i = contrastStartIndex; i < contrastColorList.Length; i++)
            {
                // The name starts 3 pixels plus the frame inside the bar's left edge, shifted by
                // any positive indent, and uses the same shrink factor as the value so both draw
                // at one size.
                dp.Draw2dText(this.Name, contrastColorList[i],
                anchor + new Point2d(contrastCheckOffsetX[i] + 3 + (indentOffset > 0 ? indentOffset : 0) + offsetX,
                (lineAnchorY + 2 + dashboard._textVerticalOffset + contrastCheckOffsetY[i])),
                false, (int)(dashboard._fontSize * sizeScale), dashboard.FontBar);
            }
        }

        /// <summary>
        /// Only items with children get a marker: "-" when expanded, "+" when collapsed, just left
        /// of the bar. It is drawn twice, black and then one pixel up-left in white, or in orange
        /// when the item is selected in the hovered viewport, so the black copy reads as a shadow.
        /// </summary>
        public virtual void DrawExpandCross(Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset, bool isActiveViewport, bool isItemHighlighted)
        {

            var crossAnchor = new Point2d(anchor.X - 5 * dashboard.Scale + (indentOffset > 0 ? indentOffset : 0), anchor.Y + 8 * dashboard.Scale);
            // draw expand or collapse
            // draw a collapse/expand button with black shadow for contrast and white text
            if (Children.Count > 0)  // only if there are children to expand or collapse
            {
                var crossColor = isItemHighlighted && isActiveViewport
                    ? System.Drawing.Color.Orange
                    : System.Drawing.Color.White;

                var fontSize = (int)(13 * dashboard.Scale);

                dp.Draw2dText(ShowChildren ? "-" : "+", System.Drawing.Color.Black, crossAnchor, true, fontSize);
                dp.Draw2dText(ShowChildren ? "-" : "+", crossColor, crossAnchor + new Point2d(-1, -1), true, fontSize);
            }
        }

        // draws a line between (associated geometries of) this item and the mouse position
        public virtual void DrawLine(Point2d anchor, Dashboard dashboard, DisplayPipeline dp)
        {
            // Returns for an empty geometry list, and UpdateBoundingBox returns false for a null
            // one, so a line is drawn only when there is at least one geometry entry. It runs from
            // the dashboard's right edge at this row to the bounding-box centre projected into
            // viewport client coordinates.
            if (AssociatedGeometry != null && AssociatedGeometry.Count == 0) return;
            if (!UpdateBoundingBox()) return;

            // draw a line between the right side of the bar and the mouse position
            Point2d p1 = new Point2d(anchor.X + dashboard.Width, anchor.Y + dashboard._padding / 2.0);
            System.Drawing.Point p1Point = new System.Drawing.Point((int)p1.X, (int)p1.Y);

            // get the p2 point
            var vp = dp.Viewport;
            // Get the center of the bounding box
            var p2 = vp.WorldToClient(Boundingbox.Value.Center);
            System.Drawing.Point p2Point = new System.Drawing.Point((int)p2.X, (int)p2.Y);
            dp.Draw2dLine(p1Point, p2Point, System.Drawing.Color.Black, 1.5f);

        }

        /// <summary>
        /// Background colour is the dashboard override when set, otherwise the bar colour with
        /// alpha scaled by BackgroundOpacity and each RGB channel divided by the darkening
        /// constant. The rectangle spans the full indented width and becomes this item's hit zone.
        /// </summary>
        public virtual void DrawBackgroundRectangle(Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset, System.Drawing.Color foregroundColor, int fullWidth)
        {
            // draw a background rectangle
            var backgroundColor = dashboard.BackgroundColorOverride ?? System.Drawing.Color.FromArgb((int)(foregroundColor.A * dashboard.BackgroundOpacity), (int)(foregroundColor.R / Dashboard.BACKGROUND_DARKENER), (int)(foregroundColor.G / Dashboard.BACKGROUND_DARKENER), (int)(foregroundColor.B / Dashboard.BACKGROUND_DARKENER));
            Rectangle = new System.Drawing.Rectangle((int)(anchor.X + (indentOffset > 0 ? indentOffset : 0)),
                                    (int)anchor.Y,
                                    fullWidth,
                                    dashboard._lineHeight);

            dp.Draw2dRectangle(Rectangle, System.Drawing.Color.Black, 0, backgroundColor);

        }

        /////////////////////////////////////////////////////////////////////////////////////////////////
        // 3d (baking version)
        ////////////////////////////////////////////////////////////////////////////////////////////////


        public virtual void DrawItem3d(ref Point2d anchor, Dashboard dashboard, List<(GeometryBase, ObjectAttributes)> geometries, int indentOffset = 0)
        {
            // World Y grows upward, so the 3d walk moves the anchor down one row per item, the
            // opposite of the screen version, with no column wrap or item limit. Each item adds
            // its bar and text to the shared list, then expanded children follow indented by
            // HorizontalOffset × font size × 0.05, e.g. 20 × 12 × 0.05 = 12 units.
            dashboard._height += dashboard._lineHeight + dashboard._padding;
            anchor.Y -= dashboard._lineHeight + dashboard._padding;

            System.Drawing.Color backgroundColor = Color;

            DrawBar3d(anchor, dashboard, geometries, indentOffset, backgroundColor);
            DrawBarText3d(anchor, dashboard, geometries, indentOffset);

            if (ShowChildren)
            {
                // go over children
                foreach (DashboardItem child in Children)
                {
                    if (child != null)
                    {
                        child.DrawItem3d(ref anchor, dashboard, geometries, indentOffset + (int)(dashboard.HorizontalOffset * dashboard._fontSize * 0.05));
                    }
                }
                if (Children.Count > 0)
                {
                    // Extra gap after a nested group; unlike the screen version, the dashboard
                    // height is not increased by it.
                    anchor.Y -= dashboard._padding * dashboard.ExtraPaddingAfterNested;
                }
            }


        }
        /// <summary>
        /// Builds bake geometry layered by height: background surface at -0.1 m, fill at 0, target
        /// markers at +0.1 m and their labels at +0.2 m, with FromMeter converting to model units.
        /// Values at or below zero produce only the background, with no fill and no target markers.
        /// </summary>
        public virtual void DrawBar3d(Point2d anchor, Dashboard dashboard, List<(GeometryBase, ObjectAttributes)> geometries, int indentOffset, System.Drawing.Color foregroundColor)
        {
            // rendering offset which moves the entire bar to the right or left depending on the offset
            var fullWidth = dashboard._widthPerColumn - System.Math.Abs(indentOffset);

            // draw a background rectangle
            DrawBackgroundRectangle3d(anchor, dashboard, geometries, indentOffset, foregroundColor, fullWidth);

            // no foreground bar or targets for empty or negative values
            if (Value <= 0)
                return;

            // draw the foreground rectangle width percentage equal to the normalized value
            var normalizedValue = (Value - MinValue) / (MaxValue - MinValue);
            // Cap min and max at 100%
            normalizedValue = CapMinMax ? (normalizedValue > 1 ? 1 : normalizedValue) : normalizedValue;
            // if all three are zero, it doesnt matter what we do
            if (Value is 0 && MaxValue is 0 && MinValue is 0)
                normalizedValue = 1;
            // Same fraction as DrawBar: e.g. Min 0, Max 100, Value 30 and full width 200 give a
            // 60-unit bar, minus twice the frame for the fill rectangle.
            var barWidth = (int)(fullWidth * normalizedValue);
            var rectangle = new System.Drawing.Rectangle((int)anchor.X + (indentOffset > 0 ? indentOffset : 0) + dashboard._frame,
                                    (int)anchor.Y + dashboard._frame,
                                    barWidth - (dashboard._frame * 2),
                                    dashboard._lineHeight - (dashboard._frame * 2));


            // draw target markers
            foreach (var target in Targets)
            {
                // Each target becomes a rectangle two metres wide centred on its position,
                // reaching 0.1 m beyond the bar's top and bottom, green when Value has reached the
                // target and red otherwise; its label holds the formatted target value above the
                // target name.
                var normalizedPosition = (target.Value - MinValue) / (MaxValue - MinValue);
                var color = Value >= target.Value ? System.Drawing.Color.Green : System.Drawing.Color.Red;

                var barWidth2 = (int)(fullWidth * normalizedPosition);
                var targetWidth = (int)(1 * NumericExtensions.FromMeter(1));
                var targetHeight = (int)(NumericExtensions.FromMeter(.1));
                var outerRectangle = new System.Drawing.Rectangle((int)anchor.X + (indentOffset > 0 ? indentOffset : 0) + dashboard._frame + barWidth2 - targetWidth,
                    (int)anchor.Y + dashboard._frame - targetHeight,
                    targetWidth * 2,
                    dashboard._lineHeight - (dashboard._frame * 2) + (targetHeight * 2));

                var surface = SurfaceFromRectangle(outerRectangle, color);
                surface.Item1.Translate(new Vector3d(0, 0, NumericExtensions.FromMeter(.1)));
                geometries.Add(surface);

                // add text the targets text above the rectangle
                var plane = Plane.WorldXY;
                // slightly to the right of the rectangle, just below its top edge, and raised above the bar
                plane.Origin = new Point3d(outerRectangle.X + NumericExtensions.FromMeter(0.1),
                    outerRectangle.Y - NumericExtensions.FromMeter(0.1) + outerRectangle.Height,
                    NumericExtensions.FromMeter(0.2));

                var text = new TextEntity()
                {
                    PlainText = StringHelper.GetFormattedValue(target.Value, Digits) + "\n" + target.Name,
                    TextHeight = NumericExtensions.FromMeter(0.5),
                    Plane = plane,
                };

                // The label reuses the marker's attributes, so it gets the same red or green
                // object colour.
                geometries.Add((text, surface.Item2));
            }

            // The fill surface is added last, at height zero between the background and the
            // markers.
            geometries.Add(SurfaceFromRectangle(rectangle, foregroundColor));
        }

        /// <summary>
        /// Turns a pixel rectangle into a world-XY plane surface over the same coordinates, paired
        /// with attributes that take their colour from the object. A rectangle at (10, 20) of size
        /// 30 × 5 yields a surface over x 10..40 and y 20..25.
        /// </summary>
        public System.ValueTuple<Rhino.Geometry.GeometryBase, Rhino.DocObjects.ObjectAttributes> SurfaceFromRectangle(System.Drawing.Rectangle rectangle, System.Drawing.Color fillColor)
        {
            var plane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, 0), Vector3d.ZAxis);
            var intervalX = new Rhino.Geometry.Interval(rectangle.X, rectangle.X + rectangle.Width);
            var intervalY = new Rhino.Geometry.Interval(rectangle.Y, rectangle.Y + rectangle.Height);
            var objectAttributes = new Rhino.DocObjects.ObjectAttributes()
            {
                ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject,
                ObjectColor = fillColor,
            };
            return (new Rhino.Geometry.PlaneSurface(plane, intervalX, intervalY), objectAttributes);
        }


        /// <summary>
        /// Same colour rule as DrawBackgroundRectangle; the surface is dropped 0.1 m and given
        /// display order -1 so it sits under the fill. It also overwrites Rectangle, the screen hit
        /// zone, with these bake coordinates.
        /// </summary>
        public virtual void DrawBackgroundRectangle3d(Point2d anchor, Dashboard dashboard, List<(GeometryBase, ObjectAttributes)> geometries, int indentOffset, System.Drawing.Color foregroundColor, int fullWidth)
        {
            // draw a background rectangle
            var backgroundColor = dashboard.BackgroundColorOverride ?? System.Drawing.Color.FromArgb((int)(foregroundColor.A * dashboard.BackgroundOpacity), (int)(foregroundColor.R / Dashboard.BACKGROUND_DARKENER), (int)(foregroundColor.G / Dashboard.BACKGROUND_DARKENER), (int)(foregroundColor.B / Dashboard.BACKGROUND_DARKENER));
            Rectangle = new System.Drawing.Rectangle((int)(anchor.X + (indentOffset > 0 ? indentOffset : 0)),
                                    (int)anchor.Y,
                                    fullWidth,
                                    dashboard._lineHeight);

            var surface = SurfaceFromRectangle(Rectangle, backgroundColor);
            surface.Item1.Translate(new Vector3d(0, 0, -NumericExtensions.FromMeter(.1)));
            surface.Item2.DisplayOrder = -1;
            geometries.Add(surface);

        }

        /// <summary>
        /// Creates two text entities 0.1 m up, vertically centred on the row: the name left-aligned
        /// half a font size inside the bar, and the value right-aligned half a font size before the
        /// column end, empty when ShowValueInName is off. Both use 70% of the font size and share
        /// one black attributes object with display order 3, above the bars.
        /// </summary>
        public virtual void DrawBarText3d(Point2d anchor, Dashboard dashboard, List<(GeometryBase, ObjectAttributes)> geometries, int indentOffset)
        {
            // value text on the right side of the bar, if enabled
            string shownValue = ShowValueInName ? $"{PreUnits} {StringHelper.GetFormattedValue(this.Value, this.Digits)} {Units}" : string.Empty;

            var offsetX = dashboard._frame;
            // draw the text inside the bar, vertically centered
            double lineAnchorY = anchor.Y + dashboard._lineHeight * .5;

            var plane = new Plane(new Point3d(anchor.X + dashboard._fontSize * 0.5 + (indentOffset > 0 ? indentOffset : 0) + offsetX, lineAnchorY, NumericExtensions.FromMeter(0.1)), Vector3d.ZAxis);
            var name = new TextEntity()
            {
                RichText = Name,
                Plane = plane,
                TextHorizontalAlignment = TextHorizontalAlignment.Left,
                TextVerticalAlignment = TextVerticalAlignment.Middle,
                TextHeight = dashboard._fontSize * .7,
                DrawForward = false,
            };
            // aligned right text detached from this item but needs to be drawn on top of it like the other one
            var plane2 = new Plane(new Point3d(anchor.X - dashboard._fontSize * 0.5 + offsetX + dashboard._widthPerColumn - (indentOffset < -1 ? indentOffset : 0), lineAnchorY, NumericExtensions.FromMeter(0.1)), Vector3d.ZAxis);

            var value = new TextEntity()
            {
                RichText = shownValue,
                Plane = plane2,
                TextHorizontalAlignment = TextHorizontalAlignment.Right,
                TextVerticalAlignment = TextVerticalAlignment.Middle,
                TextHeight = dashboard._fontSize * .7,
                DrawForward = false,
            };

            var attributes = new ObjectAttributes()
            {
                ColorSource = ObjectColorSource.ColorFromObject,
                PlotColorSource = ObjectPlotColorSource.PlotColorFromObject,
                ObjectColor = System.Drawing.Color.Black,
                PlotColor = System.Drawing.Color.Black,
                DisplayOrder = 3
            };

            geometries.Add((name, attributes));
            geometries.Add((value, attributes));
        }


        /////////////////////////////////////////////////////////////////////////////////////////////////
        // end of drawing methods
        /////////////////////////////////////////////////////////////////////////////////////////////////

        public virtual void DrawRhinoGeometries(DisplayPipeline dp, int currentDepth, int maxDepth)
        {
            // create geometry / draw throughout items
            var material = new DisplayMaterial()
            {
                Diffuse = Color,
                Emission = System.Drawing.Color.FromArgb(255, 150, 150, 150),
                IsTwoSided = false,
                Shine = 0.3,
                Transparency = this.MeshTransparencyOverride ?? 0.3
            };


            // Children are drawn first while currentDepth is below maxDepth, then this item's own
            // geometry on top. Example: maxDepth 1 draws this item's geometry and its children's,
            // but the children call with depth 1 and go no further. Each call builds its own
            // material from its item's colour, with MeshTransparencyOverride or 0.3.
            if (currentDepth < maxDepth)
            {
                // draw children first, if the maxdepth allows (also send depth along)
                foreach (var item in Children)
                    item?.DrawRhinoGeometries(dp, currentDepth + 1, maxDepth);
            }

            if (AssociatedGeometry?.Count > 0)
            {
                // draw this item last (should end up on top of the children!)
                foreach (IGH_GeometricGoo geo in AssociatedGeometry)
                {
                    if (geo != null && geo.IsValid)
                    {
                        // Dispatch by wrapper type: breps are shaded with black naked edges,
                        // curves and lines use the item colour at width 2, surfaces are shaded,
                        // points drawn plainly, and other types are drawn as Rhino objects when
                        // they cast to one.
                        switch (geo)
                        {
                            case Dashboard3dText text:
                                // draw text in 3d
                                text.Draw(dp);
                                break;
                            case GH_Brep gH_Brep:
                                {
                                    dp.DrawBrepShaded(gH_Brep.Value, material);
                                    var naked = gH_Brep.Value.DuplicateNakedEdgeCurves(true, true);

                                    if (naked is null) continue;
                                    foreach (var curve in naked)
                                        dp.DrawCurve(curve, System.Drawing.Color.Black, 2);

                                    break;
                                }
                            case GH_Mesh gH_Mesh:
                                {
                                    // Meshes with vertex colours are drawn in false colour.
                                    // Uncoloured meshes under 1000 faces are shaded from a welded
                                    // copy (1 radian angle tolerance), leaving the original as is,
                                    // and outlined by their naked edges; larger ones are shaded
                                    // directly.
                                    if (!gH_Mesh.IsValid) continue;
                                    // draw colorful mesh if it has colors!
                                    if (gH_Mesh.Value.VertexColors.Count == 0)
                                    {
                                        // get the edge curves and draw a nice wire around them
                                        if (gH_Mesh.Value.Faces.Count < 1000)
                                        {
                                            // weld the mesh for better shading
                                            var weldedMesh = gH_Mesh.Value.DuplicateMesh();
                                            weldedMesh.Weld(1);

                                            dp.DrawMeshShaded(weldedMesh, material);
                                            var polys = gH_Mesh.Value.GetNakedEdges();
                                            if (polys is null) continue;
                                            foreach (var poly in polys)
                                                dp.DrawPolyline(poly, System.Drawing.Color.Black, 2);
                                        }
                                        else
                                            dp.DrawMeshShaded(gH_Mesh.Value, material);

                                    }
                                    else
                                        dp.DrawMeshFalseColors(gH_Mesh.Value);
                                    break;
                                }
                            case GH_Curve gH_Curve:
                                dp.DrawCurve(gH_Curve.Value, this.Color, 2);
                                break;
                            case GH_Point gH_Point:
                                dp.DrawPoint(gH_Point.Value);
                                break;
                            case GH_Line gH_Line:
                                dp.DrawLine(gH_Line.Value, this.Color, 2);
                                break;
                            case GH_Surface gH_Surface:
                                dp.DrawBrepShaded(gH_Surface.Value, material);
                                break;
                            default:
                                // try to draw other object types
                                if (geo.CastTo(out RhinoObject ro))
                                    dp.DrawObject(ro);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth -1 means unlimited and maps to int.MaxValue; any other value is the maximum
        /// nesting depth, counted from 0 for this item.
        /// </summary>
        public virtual void DrawRhinoGeometries(DisplayPipeline dp)
        {

            DrawRhinoGeometries(dp, 0, PreviewNestedGeometriesDepth == -1 ? int.MaxValue : PreviewNestedGeometriesDepth);

        }


        /// <summary>
        /// Returns a copy whose vertex colours keep their RGB but get alpha 255 − transparency ×
        /// 255, truncated: 0.3 gives 178 and 0 gives 255. Meshes without vertex colours come back
        /// as unchanged copies; null is returned when duplication yields null.
        /// </summary>
        public static Mesh ChangeMeshTransparency(Mesh mesh, in double transparency)
        {
            var reMesh = mesh.DuplicateMesh();
            if (reMesh == null) return null;
            if (reMesh.VertexColors != null && reMesh.VertexColors.Count > 0)
            {
                for (int i = 0; i < reMesh.VertexColors.Count; i++)
                    reMesh.VertexColors[i] = System.Drawing.Color.FromArgb((int)(255 - (transparency * 255)), reMesh.VertexColors[i]);
            }
            return reMesh;
        }

        /// <summary>
        /// Bakes this item's own geometry, not its children's, into one group on the preferred or
        /// default dashboard layer, selecting each piece, then adds a text dot with name and
        /// description at the centre of the combined box. The layer is created even when there is
        /// nothing to bake, and passed attributes replace the defaults entirely, layer and name
        /// included.
        /// </summary>
        public virtual void BakeRhinoGeometries(ObjectAttributes attr = null)
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;
            if (doc is null) return;

            var undoRecord = doc.BeginUndoRecord("Baking Dashboarditem " + this.Name);

            // Create the layer if it does not exist
            LayerHelper.GetOrCreateLayerByFullName(string.IsNullOrEmpty(PreferredBakeLayer) ? "Dashboard_Outputs::DashboardItems" : PreferredBakeLayer, out int targetLayer, Color);

            if (AssociatedGeometry.Count == 0)
            {
                doc.EndUndoRecord(undoRecord);
                return;
            }
            var groupId = Rhino.RhinoDoc.ActiveDoc.Groups.Add();
            var guids = new List<Guid>();
            BoundingBox? itemBoundingBox = null;

            RhinoDoc.ActiveDoc.Objects.UnselectAll();

            // default object attributes (can be overwritten)
            attr = attr ?? new Rhino.DocObjects.ObjectAttributes
            {
                LayerIndex = targetLayer,
                ColorSource = ObjectColorSource.ColorFromLayer,
                Name = this.Name
            };

            var textDotAttrs = new Rhino.DocObjects.ObjectAttributes
            {
                LayerIndex = targetLayer,
                ColorSource = ObjectColorSource.ColorFromObject,
                ObjectColor = System.Drawing.Color.Black,
                Name = this.Name + " dot",
            };

            foreach (var geo in AssociatedGeometry)
            {
                if (geo is null || !geo.IsValid) continue;

                // Dashboard 3d text is baked as a centred text entity with the text's plane and
                // height; everything else goes through Grasshopper's geometry conversion.
                Guid geoGuid = new Guid();

                if (geo is Dashboard3dText text)
                {
                    // Bake 3D text as an actual Rhino text entity.
                    geoGuid = doc.Objects.Add(new TextEntity()
                    {
                        PlainText = text.Text,
                        Plane = text.Text3d.TextPlane,
                        TextHeight = text.Text3d.Height,
                        TextHorizontalAlignment = TextHorizontalAlignment.Center
                    }, attr);
                }
                else
                {
                    geoGuid = Rhino.RhinoDoc.ActiveDoc.Objects.Add(GH_Convert.ToGeometryBase(geo), attr);
                }

                // get the rhino object of the geoGuid
                var rhinoObj = Rhino.RhinoDoc.ActiveDoc.Objects.Find(geoGuid);
                // Only objects found again after adding count toward the selection, the group and
                // the bounding box.
                if (rhinoObj != null)
                {
                    rhinoObj?.Select(true);
                    // add to list of guids
                    guids.Add(geoGuid);
                    // add to group
                    Rhino.RhinoDoc.ActiveDoc.Groups.AddToGroup(groupId, geoGuid);


                    // expand the bounding box if the current one is smaller ...
                    if (itemBoundingBox is not null)
                    {
                        var newBB = itemBoundingBox.Value;
                        newBB.Union(rhinoObj.Geometry.GetBoundingBox(false));
                        itemBoundingBox = newBB;
                    }
                    else
                        itemBoundingBox = rhinoObj.Geometry.GetBoundingBox(false);
                }
            }

            // If no object was added, the undo record is closed and no text dot is created.
            if (itemBoundingBox is null)
            {
                doc.EndUndoRecord(undoRecord);
                return;
            }

            var textDot = new TextDot(Name, itemBoundingBox.Value.Center)
            {
                Point = itemBoundingBox.Value.Center,
                SecondaryText = Description,
                FontHeight = 12
            };

            var addedGuid = Rhino.RhinoDoc.ActiveDoc.Objects.AddTextDot(textDot, textDotAttrs);

            Rhino.RhinoDoc.ActiveDoc.Objects.Find(addedGuid)?.Select(true);
            Rhino.RhinoDoc.ActiveDoc.Groups.AddToGroup(groupId, addedGuid);
            // The group takes the item name, and the whole bake is one undo step.
            Rhino.RhinoDoc.ActiveDoc.Groups.ChangeGroupName(groupId, Name);
            doc.EndUndoRecord(undoRecord);
        }

        /// <summary>
        /// Asks for a point and places the description there as centred text of height 200 with a
        /// black mask colour, on the preferred layer or the default dashboard layer. A cancelled
        /// prompt returns before anything is added.
        /// </summary>
        public void BakeDescription()
        {
            var doc = Rhino.RhinoDoc.ActiveDoc;

            if (doc is null)
                return;

            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            // Check if owner dashboard is valid
            var ownerDashboard = this.ownerDashboard ?? this.OwnerDashboard;
            if (ownerDashboard == null)
            {
                ownerDashboard = new Dashboard();
                ownerDashboard.ImportProperties(new DashboardProperties());
            }

            Point3d plottingOrigin = new Point3d(0, 0, 0);
            // prompt for origin point
            var gp = new Rhino.Input.Custom.GetPoint();
            gp.SetCommandPrompt("set a pt...");
            gp.AcceptNothing(false);
            if (gp.Get() != Rhino.Input.GetResult.Point)
                return;
            plottingOrigin = gp.Point();

            if (doc is null)
                return;

            LayerHelper.GetOrCreateLayerByFullName(string.IsNullOrEmpty(PreferredBakeLayer) ? "Dashboard_Outputs::DashboardItems" : PreferredBakeLayer, out int targetLayer, Color);

            if (this.Description != null)
            {
                var addedGeo = new TextEntity()
                {
                    PlainText = this.Description,
                    Plane = new Plane(plottingOrigin, Vector3d.ZAxis),
                    TextHeight = 200,
                    TextHorizontalAlignment = TextHorizontalAlignment.Center,
                    MaskColor = System.Drawing.Color.Black,
                };
                Rhino.RhinoDoc.ActiveDoc.Objects.Add(addedGeo, new Rhino.DocObjects.ObjectAttributes { LayerIndex = targetLayer });
            }
        }

        /// <summary>
        /// Shortcuts for the three pin modes; they set only this item's property, leaving children
        /// unchanged.
        /// </summary>
        public void SetPinningDynamic() => this.PinnedPreview = DashboardItem.PinPreviewMode.OnWhenNoChildrenActive;
        public void SetPinningOff() => this.PinnedPreview = DashboardItem.PinPreviewMode.Off;
        public void SetPinningOn() => this.PinnedPreview = DashboardItem.PinPreviewMode.AlwaysOn;

        /// <summary>
        /// Frames the linked Grasshopper component on the canvas through GH_Canvas_Helper, passing
        /// 1200; nothing happens when no component is linked.
        /// </summary>
        public virtual void SelectGrasshopperComponent()
        {
            // Zoom to and select object in Grasshopper
            if (Component != null)
            {
                GH_Canvas_Helper.ZoomToComponents(new Grasshopper.Kernel.IGH_ActiveObject[1] { Component }, 1200);
            }
        }

        /// <summary>
        /// Zooms the active viewport to the associated geometry's bounding box, then redraws;
        /// nothing happens when there is no geometry.
        /// </summary>
        public virtual void ZoomToRhinoGeometries()
        {
            // Zoom to and select object in Rhino
            if (UpdateBoundingBox())
            {
                Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ZoomBoundingBox(Boundingbox.Value);
                Rhino.RhinoDoc.ActiveDoc?.Views.ActiveView?.Redraw();
            }
        }

        /// <summary>
        /// Replaces the current Rhino selection with the objects whose ids are in RhinoGuids; ids
        /// not found in the document are skipped.
        /// </summary>
        public virtual void SelectRhinoGeometries()
        {
            if (RhinoGuids != null)
            {
                // Select in Rhino from this item's guids
                Rhino.RhinoDoc.ActiveDoc.Objects.UnselectAll();
                foreach (var guid in RhinoGuids)
                {
                    Rhino.RhinoDoc.ActiveDoc.Objects.Find(guid)?.Select(true);
                }
            }
        }

        /// <summary>
        /// Clears the bar hit zone of this item and every descendant, so collapsed children cannot
        /// catch mouse hits at their old positions.
        /// </summary>
        public virtual void ResetHitRectangle()
        {
            Rectangle = DefaultRectangle;
            // call this recursively for all children
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child?.ResetHitRectangle();
                }
            }

        }

        public Dashboard GetOwner()
        {
            return ownerDashboard;
        }

        /// <summary>
        /// Returns the first target whose stored rectangle contains the point; targets never drawn
        /// keep a default rectangle and are skipped. The rectangles come from DrawTargets.
        /// </summary>
        public virtual DashboardTarget GetHighlightedTarget(in int mouseX, in int mouseY)
        {
            foreach (var target in Targets)
            {
                // skip null rectangles
                if (target.Rectangle == default)
                    continue;
                if (target.Contains(mouseX, mouseY))
                    return target;
            }
            return null;
        }

        /// <summary>
        /// A hit on either the bar or the pin square counts; both out parameters receive this item
        /// on a hit and null otherwise. Children are not searched here.
        /// </summary>
        public virtual bool Contains(in int mouseX, in int mouseY, out DashboardItem hoveredItem, out DashboardItem selectedItem)
        {
            bool contains = this.Rectangle.Contains(mouseX, mouseY) || this.pinObjectRectangle.Contains(mouseX, mouseY);
            selectedItem = hoveredItem = contains ? this : null;
            return contains;
        }

        public virtual bool ContainsPin(in int mouseX, in int mouseY)
        {
            return this.pinObjectRectangle.Contains(mouseX, mouseY);
        }

        /// <summary>
        /// Rebuilds the box from an empty start by uniting the boxes of all non-null geometries.
        /// Returns true whenever the list has at least one entry, even if every entry is null, and
        /// false for a null or empty list, leaving Boundingbox null.
        /// </summary>
        public virtual bool UpdateBoundingBox()
        {
            Boundingbox = null;

            if (AssociatedGeometry != null && AssociatedGeometry.Count > 0)
            {
                if (!Boundingbox.HasValue)
                {
                    Boundingbox = Boundingbox ?? Rhino.Geometry.BoundingBox.Empty;
                }

                // union the bounding boxes of all non-null geometries
                foreach (IGH_GeometricGoo validGeometry in AssociatedGeometry.Where(b => b != null))
                {
                    Boundingbox = Rhino.Geometry.BoundingBox.Union(Boundingbox.Value, validGeometry.Boundingbox);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists descendants depth first in pre-order, never the item itself; with allowParents
        /// false only leaves are returned. Example: for A with children B (child C) and D,
        /// A.GetAll(true) yields B, C, D and A.GetAll(false) yields C, D.
        /// </summary>
        public IEnumerable<DashboardItem> GetAll(bool allowParents = true) => _getAllNested(this, allowParents);
        protected IEnumerable<DashboardItem> _getAllNested(DashboardItem item, bool allowParents)
        {
            if (item.Children != null)
                foreach (var childItem in item.Children)
                {
                    if (childItem != null)
                    {
                        // skip pure parent items with no further children unless we want parent items in the return
                        if (allowParents || childItem.Children.Count == 0)
                            yield return childItem;

                        if (childItem.Children.Count > 0)
                            foreach (var subChildItem in _getAllNested(childItem, allowParents))
                                yield return subChildItem;
                    }
                }
        }

        /// <summary>
        /// Assignments go through the ShowChildren setter, so each sibling raises OnCollapseExpand
        /// subject to the timer check; since siblings are requested with includeThis, the item
        /// itself changes too.
        /// </summary>
        public void CollapseSiblings()
        {
            foreach (var child in GetSiblings(true))
                child.ShowChildren = false;
        }
        public void ExpandSiblings()
        {
            foreach (var child in GetSiblings(true))
                child.ShowChildren = true;
        }

        /// <summary>
        /// Siblings are the parent's children, or for a top-level item the owner dashboard's items
        /// when it has more than one. With includeThis the parent's or dashboard's own list is
        /// returned, not a copy, so changing it changes the tree; otherwise a filtered copy is
        /// returned. With neither source the result is a new empty list.
        /// </summary>
        public List<DashboardItem> GetSiblings(bool includeThis = false)
        {
            // get all sibling items
            if (Parent != null && Parent.Children.Count > 0)
            {
                if (includeThis)
                    return Parent.Children;
                else
                    return Parent.Children.Where(c => c != this).ToList();
            }
            else if (NestedDepth == 0 && OwnerDashboard != null && OwnerDashboard.Items.Count > 1)
            {
                if (includeThis)
                    return OwnerDashboard.Items;
                else
                    return OwnerDashboard.Items.Where(c => c != this).ToList();
            }
            else
                // return empty list
                return new List<DashboardItem>();
        }

        /// <summary>
        /// Changes only direct children, through the ShowChildren setter, so each one raises its
        /// collapse event.
        /// </summary>
        public void CollapseChildren()
        {
            if (Children != null)
                foreach (var child in Children)
                    child.ShowChildren = false;
        }
        public void ExpandChildren()
        {
            if (Children != null)
                foreach (var child in Children)
                    child.ShowChildren = true;
        }

        /// <summary>
        /// Expands this item and every descendant; CollapseAllNested below collapses only the
        /// descendants and leaves this item's own state as it is.
        /// </summary>
        public void ExpandAllNested()
        {
            ShowChildren = true;
            foreach (var child in GetAll(true))
                child.ShowChildren = true;
        }
        public void CollapseAllNested()
        {
            foreach (var child in GetAll(true))
                child.ShowChildren = false;
        }

        /// <summary>
        /// Expands this item and sets every descendant to AlwaysOn; this item's own pin mode is
        /// left unchanged, as it is in UnpinAllNested.
        /// </summary>
        public void PinAllNested()
        {
            ShowChildren = true;
            foreach (var child in GetAll(true))
                child.PinnedPreview = DashboardItem.PinPreviewMode.AlwaysOn;

        }
        public void UnpinAllNested()
        {
            foreach (var child in GetAll(true))
                child.PinnedPreview = DashboardItem.PinPreviewMode.Off;
        }
        /// <summary>
        /// True when any descendant, not this item itself, is pinned AlwaysOn.
        /// </summary>
        public bool HasNestedPins()
        {
            return GetAll(true).Any(i => i.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn);
        }
        /// <summary>
        /// Expands the direct children of this item and of each sibling; top-level items without a
        /// parent do nothing here.
        /// </summary>
        public void ExpandChildrenOfSiblings()
        {
            if (Parent != null && Parent.Children != null)
                foreach (var child in GetSiblings(true))
                    child.ExpandChildren();
        }

        // function to create a new, detached copy of an existing dashboard object
        // this can be used to override certain properties only for a new copy that is then added
        public static DashboardItem FromAnother(DashboardItem inheritedItem,
                                    string name = "",
                                    string description = "",
                                    double? minValue = null,
                                    double? maxValue = null,
                                    double? value = null,
                                    bool? showChildren = null,
                                    System.Drawing.Color? color = null,
                                    System.Drawing.Color? textColor = null,
                                    int? priority = null,
                                    DashboardItem parent = null,
                                    List<IGH_GeometricGoo> geometries = null,
                                    List<Guid> guids = null,
                                    bool capMinMax = true,
                                    double? meshTransparencyOverride = null,
                                    bool? showMouseOverLine = null,
                                    bool? showValueInName = null,
                                    int? digits = null,
                                    string preUnits = "",
                                    string units = ""
            )
        {
            // use the inherited name if no new name is provided
            var newItem = new DashboardItem(inheritedItem.Name)
            {
                Name = string.IsNullOrEmpty(name) ? inheritedItem.Name : name,
                Description = string.IsNullOrEmpty(description) ? inheritedItem.Description : description,
                Value = value ?? inheritedItem.Value,
                MinValue = minValue ?? inheritedItem.MinValue,
                MaxValue = maxValue ?? inheritedItem.MaxValue,
                Color = color ?? inheritedItem.Color,
                TextColor = textColor ?? inheritedItem.TextColor,
                Priority = priority ?? inheritedItem.Priority,
                ShowChildren = showChildren ?? inheritedItem.ShowChildren,
                Parent = parent ?? inheritedItem.Parent,
                AssociatedGeometry = geometries ?? inheritedItem.AssociatedGeometry,
                ShowValueInName = showValueInName ?? inheritedItem.ShowValueInName,
                ShowMouseOverLine = showMouseOverLine ?? inheritedItem.ShowMouseOverLine,
                Digits = digits ?? inheritedItem.Digits,
                Units = string.IsNullOrEmpty(units) ? inheritedItem.Units : units,
                PreUnits = string.IsNullOrEmpty(preUnits) ? inheritedItem.PreUnits : preUnits,
                PinnedPreview = inheritedItem.PinnedPreview,
                RhinoGuids = guids ?? inheritedItem.RhinoGuids
            };

            // Properties not overridden come from the source item. With a transparency override
            // the copy gets a fresh geometry list in which every mesh is a duplicate with
            // rewritten vertex alphas, so the source's meshes keep their colours; without one the
            // copy shares the source's geometry list and inherits its transparency value.
            if (meshTransparencyOverride.HasValue)
            {
                newItem.MeshTransparencyOverride = meshTransparencyOverride;

                // change the transparency of meshes (on copies: the given and the inherited wrappers stay as they are)
                newItem.AssociatedGeometry = newItem.AssociatedGeometry.Select(g => g is GH_Mesh m ? m.DuplicateGeometry() : g).ToList();
                foreach (var meshGoo in newItem.AssociatedGeometry.OfType<GH_Mesh>())
                    meshGoo.Value = ChangeMeshTransparency(meshGoo.Value, meshTransparencyOverride.Value);
            }
            else
                newItem.MeshTransparencyOverride = inheritedItem.MeshTransparencyOverride;

            // Only an explicitly passed parent receives the copy in its Children and sets its
            // depth; an inherited Parent is referenced but the copy is not added to it, and
            // NestedDepth stays 0.
            if (parent != null)
            {
                parent.Children.Add(newItem);
                newItem.NestedDepth = parent.NestedDepth + 1;
            }

            // Targets are duplicated one by one and re-parented by the Targets setter, so editing
            // them leaves the source's targets untouched.
            if (inheritedItem.Targets.Count > 0)
                newItem.Targets = inheritedItem.Targets.Select(t => t.Duplicate()).ToList();

            // Children are copied recursively with the new item as parent, so the subtree is
            // detached from the source's lists; no transparency override is passed down to them.
            if (inheritedItem.Children?.Any() == true)
                newItem.Children = inheritedItem.Children.Select(c => FromAnother(c, parent: newItem)).ToList();

            return newItem;
        }

        /// <summary>
        /// Fluent helpers that replace the geometry list and return this item for chaining; this
        /// overload keeps the caller's list instance.
        /// </summary>
        public DashboardItem WithGeometry(List<IGH_GeometricGoo> inputGeometries)
        {
            this.AssociatedGeometry = inputGeometries;
            return this;
        }
        /// <summary>
        /// Wraps the Rhino geometry through Grasshopper's conversion into a one-element list.
        /// </summary>
        public DashboardItem WithGeometry(GeometryBase inputGeometry)
        {
            this.AssociatedGeometry = new List<IGH_GeometricGoo>
            {
                GH_Convert.ToGeometricGoo(inputGeometry)
            };
            return this;
        }
        public DashboardItem WithGeometry(IGH_GeometricGoo inputGeometry)
        {
            this.AssociatedGeometry = new List<IGH_GeometricGoo>
            {
                inputGeometry
            };
            return this;
        }

        #region IGH_Goo impl...

        /// <summary>
        /// Grasshopper sees every dashboard item as valid, with an empty reason text.
        /// </summary>
        bool IGH_Goo.IsValid => true;

        string IGH_Goo.IsValidWhyNot => "";

        string IGH_Goo.TypeName => "Contoso Dashboard Item";

        string IGH_Goo.TypeDescription => "Dashboard Item, part of Contoso Dashboards";

        /// <summary>
        /// Builds a copy through FromAnother, then gives it duplicated geometry and replaces its
        /// children with copies of duplicated children, so geometry wrappers are not shared with
        /// the source; null geometry entries stay null.
        /// </summary>
        IGH_Goo IGH_Goo.Duplicate()
        {
            var newDashboardItem = DashboardItem.FromAnother(this);
            newDashboardItem.AssociatedGeometry = this.AssociatedGeometry.Select(o => o?.DuplicateGeometry()).ToList();
            newDashboardItem.Children = this.Children.Select(o => FromAnother((DashboardItem)((IGH_Goo)o).Duplicate(), parent: newDashboardItem)).ToList();
            return newDashboardItem;
        }

        string IGH_Goo.ToString()
        {
            return "Contoso DashboardItem: " + Name;
        }

        IGH_GooProxy IGH_Goo.EmitProxy() => throw null;
        bool IGH_Goo.CastFrom(object source) => false;
        /// <summary>
        /// Casting to GH_Mesh succeeds when the item holds at least one mesh or brep: all meshes
        /// are appended into one mesh and each brep is meshed with fast render settings and
        /// appended. Every other target type fails with a default value.
        /// </summary>
        bool IGH_Goo.CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(GH_Mesh) && AssociatedGeometry.OfType<GH_Mesh>().Count() + AssociatedGeometry.OfType<GH_Brep>().Count() > 0)
            {
                Mesh geo = new Mesh();
                foreach (var mesh in AssociatedGeometry.OfType<GH_Mesh>())
                    geo.Append(mesh.Value);
                foreach (var brep in AssociatedGeometry.OfType<GH_Brep>())
                    geo.Append(Mesh.CreateFromBrep(brep.Value, MeshingParameters.FastRenderMesh));
                target = (T)(object)new GH_Mesh(geo);
                return true;
            }
            target = default;
            return false;
        }

        object IGH_Goo.ScriptVariable() => this;
        #endregion

        #region IGH_Serializable impl...

        /// <summary>
        /// Stores the display and value fields under fixed keys, the targets as one compact JSON
        /// string, and each child recursively in a child chunk numbered by its index inside a
        /// children chunk. Geometry, Rhino ids, pin and expand state, priority and the other fields
        /// not listed here are not written, so they do not survive a round trip.
        /// </summary>
        bool GH_ISerializable.Write(GH_IWriter writer)
        {
            // Save the normal stuff
            writer.SetString("name", Name);
            writer.SetString("description", Description);
            writer.SetDrawingColor("color", Color);
            writer.SetDrawingColor("textColor", TextColor);

            writer.SetDouble("value", Value);
            writer.SetDouble("minValue", MinValue);
            writer.SetDouble("maxValue", MaxValue);
            writer.SetBoolean("capMinMax", CapMinMax);
            writer.SetBoolean("showValueInName", ShowValueInName);

            writer.SetInt32("digits", Digits);
            writer.SetString("units", Units);
            writer.SetString("preUnits", PreUnits);
            writer.SetString("id", ID);
            writer.SetBoolean("m_hasColorSet", m_hasColorSet);
            // Store targets as JSON string
            if (Targets?.Count > 0)
            {
                var jsonTargets = JsonSerializer.Serialize(Targets, new JsonSerializerOptions
                {
                    WriteIndented = false,
                });
                writer.SetString("targets", jsonTargets);
            }
            // Store children in hierarchical format
            if (Children?.Count > 0)
            {
                var childrenChunk = writer.CreateChunk("children", Children.Count);
                for (int i = 0; i < Children.Count; i++)
                {
                    var childChunk = childrenChunk.CreateChunk("child", i);
                    ((GH_ISerializable)Children[i])?.Write(childChunk);
                }
            }
            return true;
        }

        /// <summary>
        /// Every missing key falls back to a default: black colours, value and minimum 0, maximum
        /// 100, CapMinMax true, one digit, empty strings. The id is replaced only when stored, so
        /// an item without one keeps the GUID from its initializer.
        /// </summary>
        bool GH_ISerializable.Read(GH_IReader reader)
        {
            string name = string.Empty;
            reader.TryGetString("name", ref name);
            Name = name;

            string description = string.Empty;
            reader.TryGetString("description", ref description);
            Description = description;

            System.Drawing.Color color = System.Drawing.Color.Black;
            reader.TryGetDrawingColor("color", ref color);
            Color = color;
            System.Drawing.Color textColor = System.Drawing.Color.Black;
            reader.TryGetDrawingColor("textColor", ref textColor);
            TextColor = textColor;

            var value = 0.0;
            reader.TryGetDouble("value", ref value);
            Value = value;

            double minValue = 0.0;
            reader.TryGetDouble("minValue", ref minValue);
            MinValue = minValue;

            double maxValue = 100;
            reader.TryGetDouble("maxValue", ref maxValue);
            MaxValue = maxValue;

            bool capMM = true;
            reader.TryGetBoolean("capMinMax", ref capMM);
            CapMinMax = capMM;

            bool showValInName = false;
            reader.TryGetBoolean("showValueInName", ref showValInName);
            ShowValueInName = showValInName;

            int digits = 1;
            reader.TryGetInt32("digits", ref digits);
            Digits = digits;

            string unit = string.Empty;
            reader.TryGetString("units", ref unit);
            Units = unit;

            string preUn = string.Empty;
            reader.TryGetString("preUnits", ref preUn);
            PreUnits = preUn;


            string id = string.Empty;
            if (reader.TryGetString("id", ref id))
                ID = id;

            bool m_hasColorSetTemp = false;
            reader.TryGetBoolean("m_hasColorSet", ref m_hasColorSetTemp);
            m_hasColorSet = m_hasColorSetTemp;

            // Read targets from JSON string
            if (reader.ItemExists("targets"))
            {
                var jsonTargets = string.Empty;
                // Invalid JSON results in an empty target list instead of an exception; a null
                // result keeps the existing targets, and a valid list is re-parented by the
                // Targets setter.
                if (reader.TryGetString("targets", ref jsonTargets) && !string.IsNullOrEmpty(jsonTargets))
                {
                    try
                    {
                        var deserializedTargets = JsonSerializer.Deserialize<List<DashboardTarget>>(jsonTargets);
                        if (deserializedTargets != null)
                            Targets = deserializedTargets;
                    }
                    catch (JsonException)
                    {
                        // on deserialization errors fall back to an empty list
                        Targets = new List<DashboardTarget>();
                    }
                }
            }

            // Read children from hierarchical format
            if (reader.ChunkExists("children"))
            {
                var childrenReader = reader.FindChunk("children");
                if (childrenReader != null)
                {
                    // Children are rebuilt from the chunk count, each read into a new item, linked
                    // back to this one and placed one level deeper; the existing children list is
                    // replaced only when the children chunk exists.
                    int childCount = childrenReader.ChunkCount;
                    Children = new List<DashboardItem>(childCount);

                    for (int i = 0; i < childCount; i++)
                    {
                        var childReader = childrenReader.FindChunk("child", i);
                        if (childReader != null)
                        {
                            var childItem = new DashboardItem();
                            ((GH_ISerializable)childItem).Read(childReader);
                            childItem.Parent = this;
                            childItem.NestedDepth = NestedDepth + 1;
                            Children.Add(childItem);
                        }
                    }
                }
            }
            return true;
        }
        #endregion
    }

}

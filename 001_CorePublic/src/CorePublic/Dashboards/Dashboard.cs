/*
 * Draws a scaled, hierarchical 2D dashboard of items over Rhino viewports, with tooltips, hover
 * highlighting and 3D previews of item geometry. Each Dashboard registers itself in a static list
 * and owns a DashboardConduit. The conduit's Rhino draw callbacks call back into
 * DrawDashboardOverlay, DrawDashboardForeground and DrawRhino3dItems, and UseOverlayChannel and
 * UseOverlayChannel3d pick the channel for each. Every item drawing pass recomputes the scaled
 * layout fields in UpdateScales, and IsMouseInside and UpdateHighlightedItem read those fields,
 * together with X, Y and _height, to hit-test mouse coordinates. The highlight state found there
 * drives the tooltips, the hover line and which Rhino objects the conduit hides. DashboardHider
 * disables every registered dashboard for a scope and restores their earlier states on Dispose.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Setup;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Grasshopper;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;

namespace RENLAVIA.CorePublic.Dashboards
{
    /// <summary>
    /// Copies its inherited DashboardProperties values from a properties object at construction or
    /// through ImportProperties. Drawing reads scaled copies of those values that UpdateScales
    /// writes.
    /// </summary>
    public class Dashboard : DashboardProperties
    {
        public enum LogoDisplay
        {
            Unset = 0,
            None = 1,
            White = 2,
            Black = 3,
            /// <summary>
            /// UseLINKStaticVariant shares White's underlying value 2, so the two names cannot be
            /// told apart at runtime.
            /// </summary>
            UseLINKStaticVariant = White
        }

        public enum DrawChannel
        {
            Auto = 0,
            Overlay = 1,
            Foreground = 2
        }

        /// <summary>
        /// Every constructed dashboard appends itself here, and DashboardHider works from a
        /// snapshot of this list.
        /// </summary>
        public static List<Dashboard> ActiveDashboards { get; set; } = new List<Dashboard>();
        public LogoDisplay Logo { get; set; }
        /// <summary>
        /// Builds a new point (20, 40) on each read.
        /// </summary>
        public static Point DefaultAnchor { get { return new Point(20, 40); } }
        public DashboardMouseCallback MouseCallback { get; set; }
        /// <summary>
        /// Null and false both send 2D drawing through DrawDashboardOverlay. Only true sends it
        /// through DrawDashboardForeground.
        /// </summary>
        public bool? UseOverlayChannel { get; set; }
        /// <summary>
        /// True draws item 3D geometry from the conduit's DrawOverlay. False or null draws it from
        /// PostDrawObjects.
        /// </summary>
        public bool? UseOverlayChannel3d { get; set; }
        /// <summary>
        /// When set, the conduit skips both 2D dashboard paths and draws only the hover line from
        /// EtoHoverLineAnchor.
        /// </summary>
        public bool SuppressViewportChrome { get; set; }
        public bool Enabled
        {
            get => _enabled;
            // Pushes the flag into the conduit and the mouse callback, so turning it off stops
            // both drawing and mouse handling. In this class the conduit's own flag is assigned
            // only here, and a RhinoCommon conduit starts disabled, so a new dashboard begins
            // drawing once a caller assigns Enabled.
            set
            {
                _enabled = value;
                conduit.Enabled = value;
                if (MouseCallback != null)
                    MouseCallback.Enabled = value;
            }
        }

        public int MaxItems { get; set; } = 200;
        public List<DashboardItem> Items { get; set; } = new List<DashboardItem>();
        /// <summary>
        /// DrawBackgroundRectangle reads these two with X and Y to size the background, then sets
        /// both to zero.
        /// </summary>
        public int MaxDrawnX { get; set; }
        public int MaxDrawnY { get; set; }
        public DashboardItem SelectedItem
        {
            get => selectedItem; set
            {
                selectedItem = value;
            }
        }
        public DashboardItem HighlightedItem
        {
            get => highlightedItem; set
            {
                highlightedItem = value;
            }
        }
        /// <summary>
        /// Holds screen coordinates, not viewport client coordinates. The conduit subtracts the
        /// active view's client origin before drawing from it.
        /// </summary>
        public Point? EtoHoverLineAnchor { get; set; }
        public DashboardTarget HighlightedTarget { get => highlightedTarget; set => highlightedTarget = value; }
        public int ColumnSpacing { get; set; } = 15;


        public bool DrawLINKLogo { get; set; } = true;

        /// <summary>
        /// Set back to zero on every DrawDashboardOverlay call.
        /// </summary>
        public int drawnItemsOnTheScreenCounter;
        /// <summary>
        /// Records whether the last mouse-over pass had a highlighted item.
        /// </summary>
        public bool wasHighlighted;

        private DashboardItem selectedItem;
        private DashboardItem highlightedItem;
        private DashboardTarget highlightedTarget;
        private const int HORIZONTAL_PADDING = 25; //pushing the horisontal mouse clicking area opposite to the mouse to compensate the circle

        //scaled variables
        public int columnCount;
        /// <summary>
        /// Scaled layout values, rewritten by UpdateScales at the start of each item drawing pass.
        /// DrawAllItems restarts _height from _lineHeight before the items draw.
        /// </summary>
        public int _widthPerColumn;
        public int _height;
        public int _fontSize;
        public int _lineHeight;
        public int _frame;
        public int _textVerticalOffset;
        public int _padding;
        public const double BACKGROUND_DARKENER = 1.4;
        public int _columnSpacing;
        private bool _enabled = true;
        /// <summary>
        /// Base sizes for the tooltip header and description text, multiplied by Scale and
        /// truncated when drawn. At Scale 1.5 they become 16 and 13.
        /// </summary>
        public const int tooltipFontSizeHeader = 11;
        public const int tooltipFontSizeDescription = 9;


        public DisplayBitmap displayBitmapWhite;
        public DisplayBitmap displayBitmapBlack;

        public Bitmap bitmapWhite;
        public Bitmap bitmapBlack;


        /// <summary>
        /// Created once per dashboard in the constructor. Its Rhino callbacks are what invoke the
        /// drawing methods of this class.
        /// </summary>
        public DashboardConduit conduit;
        /// <summary>
        /// Runs the properties constructor first, which creates MouseCallback, and only then binds
        /// the component. The conduit uses that binding to decide when to draw and when to disable
        /// the dashboard.
        /// </summary>
        public Dashboard(IGH_Component component, DashboardProperties p = null) : this(p)
        {
            MouseCallback.Component = component;
        }

        /// <summary>
        /// A null p is replaced by defaults, and an empty font name keeps the inherited font.
        /// MouseCallback is created disabled, and DrawAllItems switches it on. The conduit is built
        /// after MouseCallback, the logo is set up after that, and the dashboard is added to
        /// ActiveDashboards last.
        /// </summary>
        public Dashboard(DashboardProperties p = null)
        {
            p = p ?? new DashboardProperties();
            OwnerTag = p.OwnerTag;
            Name = p.Name;
            X = p.X;
            Y = p.Y;
            Width = p.Width;
            Scale = p.Scale;
            FontSize = p.FontSize;
            LineHeight = p.LineHeight;
            Padding = p.Padding;
            HorizontalOffset = p.HorizontalOffset;
            Frame = p.Frame;
            TextVerticalOffset = p.TextVerticalOffset;
            MouseCallback = new DashboardMouseCallback(this) { Enabled = false };
            ShowAllViewPorts = p.ShowAllViewPorts;
            ShowTargets = p.ShowTargets;
            BackgroundOpacity = p.BackgroundOpacity;
            ShowPinObjects = p.ShowPinObjects;
            ExtraPaddingAfterNested = p.ExtraPaddingAfterNested;
            FontBar = String.IsNullOrEmpty(p.FontBar) ? FontBar : p.FontBar;
            FontDescription = String.IsNullOrEmpty(p.FontDescription) ? FontDescription : p.FontDescription;
            BackgroundColorOverride = p.BackgroundColorOverride;
            BackgroundColor = p.BackgroundColor;
            conduit = new DashboardConduit(this);
            SetLinkLogo.SetLogo(this);
            ActiveDashboards.Add(this);
        }

        ~Dashboard()
        {
            ActiveDashboards.Remove(this);
        }

        /// <summary>
        /// Meant for a using block: constructing the hider disables every registered dashboard, and
        /// disposing it restores each one's previous Enabled value.
        /// </summary>
        public static DashboardHider GetHider()
        {
            return new DashboardHider();
        }

        /// <summary>
        /// Called from PostDrawObjects or DrawOverlay, depending on UseOverlayChannel3d. The
        /// hovered item's geometry is previewed only while the mouse is over the item itself, not
        /// over one of its targets.
        /// </summary>
        public void DrawRhino3dItems(DisplayPipeline dp)
        {
            if (!Enabled || Items == null) return;

            // Draw the object intersection preview if one is present.
            if (HighlightedItem != null && HighlightedTarget == null)
                HighlightedItem.DrawRhinoGeometries(dp);

            // With ShowPinObjects on, pinned items also draw. Draw3dOnlyWhenExpanded limits this
            // to items whose children are shown.
            if (ShowPinObjects)
            {
                foreach (var item in GetFlattenedItemList())
                {
                    if (item == null) continue;
                    if (item.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn)
                    {
                        if (!item.Draw3dOnlyWhenExpanded || item.ShowChildren)
                            item.DrawRhinoGeometries(dp);
                    }
                    // These items stop drawing while one of their direct children is the hovered
                    // item, so only the child's preview is shown.
                    if (item.PinnedPreview == DashboardItem.PinPreviewMode.OnWhenNoChildrenActive)
                    {
                        if (!item.Draw3dOnlyWhenExpanded || item.ShowChildren)
                        {
                            if (!item.Children.Contains(HighlightedItem))
                                item.DrawRhinoGeometries(dp);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Does work only when UseOverlayChannel is true. It mirrors the first and last blocks of
        /// DrawDashboardOverlay, which skips them in that case, so each pass draws the dashboard in
        /// just one channel.
        /// </summary>
        public void DrawDashboardForeground(DisplayPipeline dp)
        {

            if (UseOverlayChannel == true) // overlay
            {
                // _height is recomputed while the items draw, so a changed value means the
                // background was sized for a different layout.
                int _heightOld = _height;

                if (BackgroundColor.A > 0)
                {
                    //General three d surfaces drawn after this can overlap.
                    //The ideal thing might be to draw the ditems separately and before the surref
                    if (ShowAllViewPorts || dp.Viewport.Name == RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Name)
                    {
                        DrawBackgroundRectangle(dp);
                    }
                }

                DrawAllItems(dp);

                // After a height change, the active view and then all views are redrawn, and the
                // pass is repeated so the background and items match the new size.
                if (_heightOld != _height)
                {
                    var cmdActiveView = RhinoDoc.ActiveDoc?.Views.ActiveView;
                    if (cmdActiveView != null)
                        cmdActiveView.Redraw();
                    RhinoDoc.ActiveDoc.Views.Redraw();

                    DrawBackgroundRectangle(dp);
                    DrawAllItems(dp);
                }
            }


            // The tooltip is drawn after the items, so it lies on top of them.
            if (UseOverlayChannel == true)
            {
                if (HighlightedItem != null)
                {
                    DrawMouseOver(dp);
                    wasHighlighted = true;
                }
                else
                    wasHighlighted = false;
            }

        }


        /// <summary>
        /// Example: X=20, Y=40, MaxDrawnX=300, MaxDrawnY=200 gives width 300-20+25=305 and height
        /// 200-40+20=180. The center is (162.5, 120), so the box spans x 10..315 and y 30..210,
        /// starting 10 pixels above and left of the anchor.
        /// </summary>
        public void DrawBackgroundRectangle(DisplayPipeline dp)
        {
            float width = MaxDrawnX - X + HORIZONTAL_PADDING;
            float height = MaxDrawnY - Y + 20;

            float XOffset = -10;
            float YOffset = -10;

            dp.DrawRoundedRectangle(new PointF(X + (0.5f * width) + XOffset,
                                               Y + (0.5f * height) + YOffset),
                                    width, height, 5, BackgroundColor, 0, BackgroundColor);
            // Both values are set to zero after use, so the next rectangle depends only on values
            // written after this call.
            MaxDrawnY = 0;
            MaxDrawnX = 0;
        }

        /// <summary>
        /// Writes to the Rhino command line only while DEBUG is true. The prefix is the millisecond
        /// part of the current time (0 to 999), not a full timestamp.
        /// </summary>
        public void WL(string s)
        {
            if (DEBUG)
                RhinoApp.WriteLine($"{DateTime.Now.Millisecond}{s}");
        }
        /// <summary>
        /// Called from the conduit's DrawOverlay. When UseOverlayChannel is not true, it draws the
        /// background, the items and the tooltip here. In every case it resets the on-screen
        /// counter and, if the dashboard is enabled and in an allowed viewport, draws the logo
        /// sprite.
        /// </summary>
        public void DrawDashboardOverlay(DisplayPipeline dp)
        {
            if (UseOverlayChannel != true)
            {
                int _heightOld = _height;

                if (BackgroundColor.A > 0)
                {
                    //General three d surfaces drawn after this can overlap.
                    //The ideal thing might be to draw the ditems separately and before the surref
                    if (ShowAllViewPorts || dp.Viewport.Name == RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Name)
                    {
                        DrawBackgroundRectangle(dp);
                    }
                }

                DrawAllItems(dp);

                if (_heightOld != _height)
                {
                    var cmdActiveView = RhinoDoc.ActiveDoc?.Views.ActiveView;
                    if (cmdActiveView != null)
                        cmdActiveView.Redraw();
                    RhinoDoc.ActiveDoc.Views.Redraw();

                    DrawBackgroundRectangle(dp);
                    DrawAllItems(dp);
                }
            }
            drawnItemsOnTheScreenCounter = 0;

            if (!Enabled || Items == null)
                return;

            var activeView = RhinoDoc.ActiveDoc.Views.ActiveView;
            if (activeView == null)
                return;
            // Unless ShowAllViewPorts is set, only the active view's viewport gets the logo and
            // the tooltip.
            if (!ShowAllViewPorts && dp.Viewport.Name != activeView.ActiveViewport.Name)
                return;

            SetLinkLogo.DrawSprite(this, dp);

            if (UseOverlayChannel != true)
            {
                if (HighlightedItem != null)
                {
                    DrawMouseOver(dp);
                    wasHighlighted = true;
                }
                else
                    wasHighlighted = false;
            }
        }

        /// <summary>
        /// Example: LineHeight 20 at Scale 1.5 gives _lineHeight 30. The frame cap is
        /// (int)((30-4.5)/2)=12, so a Frame of 15 becomes 12 and leaves a middle band of at least 3
        /// scaled pixels.
        /// </summary>
        public void UpdateScales()
        {
            _lineHeight = (int)(LineHeight * Scale);
            _fontSize = (int)(FontSize * Scale);
            _widthPerColumn = (int)(Width * Scale);
            _textVerticalOffset = (int)(TextVerticalOffset * Scale);
            _frame = Math.Min(Frame, (int)((_lineHeight - 3 * Scale) / 2.0)); // guarantees at least a unit line in the vertical midle
            _padding = (int)(Padding * Scale);
            _columnSpacing = (int)(ColumnSpacing * Scale);

            // Resets to one column on every pass. IsMouseInside and the debug box widen the hit
            // area by _widthPerColumn + ColumnSpacing for each extra column.
            columnCount = 1;
        }

        /// <summary>
        /// Controls WL output and the red debug box. DrawAllItems sets it back to false at the
        /// start of each pass.
        /// </summary>
        private bool DEBUG { get; set; } = false;

        /// <summary>
        /// Draws every root item, which passes drawing on to its children, from the anchor point.
        /// It also turns the mouse callback on so that hovering starts working once the dashboard
        /// is visible.
        /// </summary>
        private void DrawAllItems(DisplayPipeline dp)
        {
            DEBUG = false;
            if (!Enabled || Items == null)
            {
                return;
            }

            // If there is no active view, this filter lets drawing go ahead.
            if (!ShowAllViewPorts &&
                RhinoDoc.ActiveDoc.Views.ActiveView != null &&
                dp.Viewport.Name != RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.Name)
            {
                return;
            }

            // Registering the base point
            _height = _lineHeight;

            // The moment we get inside here we assume the mouse is inside the dashboard and there is no harm in enabling it.
            MouseCallback.Enabled = true;

            // Each item gets this point by reference, so it can move the drawing position for the
            // item after it.
            Point2d topLeftPoint = new Point2d(X, Y);

            // Scaled values must be current before any item reads them.
            UpdateScales();

            // The hover line is drawn before the items, so they paint over it.
            if (HighlightedItem != null)
                DrawMouseOverLine(dp);
            if (Items != null)
                foreach (var item in Items)
                    item?.DrawItem(ref topLeftPoint, this, dp);

        }

        /// <summary>
        /// Called only when HighlightedItem is set. Example: an item rectangle at X 20, width 300,
        /// Y 60 and height 20 starts the line at (120, 70), which is 200 pixels left of the right
        /// edge at mid-height.
        /// </summary>
        public virtual void DrawMouseOverLine(DisplayPipeline dp)
        {
            if (highlightedItem.ShowMouseOverLine)
                HighlightedItem.DrawLine(new Point2d(HighlightedItem.Rectangle.X + HighlightedItem.Rectangle.Width - 200,
                    HighlightedItem.Rectangle.Y + HighlightedItem.Rectangle.Height / 2.0), this, dp);
        }

        /// <summary>
        /// Handles three cases: the mouse on the pin, on the item body, or on a target. It expects
        /// HighlightedItem to be set, as both callers check.
        /// </summary>
        public virtual void DrawMouseOver(DisplayPipeline dp)
        {
            if (HighlightedTarget == null && highlightedItem.PinnedMouseOver)
            {
                DrawMouseTooltip("Toggle pin", "Pinning allows you to keep the preview in 3d while hovering around", dp);
                return;
            }

            if (HighlightedTarget == null)
            {
                StringBuilder descriptionBuilder = new StringBuilder();

                // Check if the highlighted item differs from the selected item.
                if (highlightedItem != SelectedItem)
                    descriptionBuilder.Append(SelectedItem.Description + "\n\n");

                descriptionBuilder.Append(highlightedItem.Description);

                if (highlightedItem.Targets.Count > 0)
                {
                    descriptionBuilder.Append("\n\nTargets:");
                    for (int i = 0; i < highlightedItem.Targets.Count; i++)
                    {
                        descriptionBuilder.Append($"\n- {highlightedItem.Targets[i].Name}: {highlightedItem.Targets[i].ValueFormatted} {highlightedItem.Units}");
                    }
                }

                // One to 19 children are listed one per line, each marked "(hidden)" while the
                // item's children are collapsed. Twenty or more become a single count line.
                if (highlightedItem.Children.Count > 0 && highlightedItem.Children.Count < 20)
                {
                    descriptionBuilder.Append("\n\nSub Categories available:");
                    for (int i = 0; i < highlightedItem.Children.Count; i++)
                    {
                        if (highlightedItem.Children[i] != null)
                        {
                            descriptionBuilder.Append($"\n- {highlightedItem.Children[i].Name} {highlightedItem.Children[i].ValueFormatted} {highlightedItem.Children[i].Units}");
                            if (!highlightedItem.ShowChildren)
                                descriptionBuilder.Append(" (hidden)");
                        }
                    }
                }

                if (highlightedItem.Children.Count >= 20)
                {
                    descriptionBuilder.Append($"\n{highlightedItem.Children.Count} Subcategories available...");
                }

                // Leading and trailing newlines and spaces are trimmed so empty sections leave no
                // blank lines. Units are appended only when they are not empty.
                DrawMouseTooltip($"{(highlightedItem != SelectedItem ? SelectedItem.Name + ", " : "")}{highlightedItem.Name}: {highlightedItem.ValueFormatted}{(String.IsNullOrEmpty(highlightedItem.Units) ? "" : " " + highlightedItem.Units)}",
                    descriptionBuilder.ToString().TrimEnd('\r', '\n', ' ').TrimStart('\n', ' '), dp);
            }
            else
            {
                //we are pointing the target, switching text in this case

                //if no target name, we put the value into the heading and skip value from the description
                if (String.IsNullOrEmpty(HighlightedTarget.Name))
                {
                    // With a null description the ?. gives an empty prefix, and TrimStart then
                    // removes the leading newline.
                    DrawMouseTooltip($@"{HighlightedTarget.ValueFormatted} {highlightedItem.Units}",
                         $"{HighlightedTarget.Description?.TrimEnd('\r', '\n', ' ')}\nTarget is {HighlightedTarget.ValueFormatted} and the current value is {highlightedItem.ValueFormatted}".TrimStart('\n'), dp);
                    return;
                }

                // For a named target, the heading shows the name and value, and the description
                // adds the units after the current value.
                DrawMouseTooltip($@"{HighlightedTarget.Name}: {HighlightedTarget.ValueFormatted} {highlightedItem.Units}",
                    $"{HighlightedTarget.Description?.TrimEnd('\r', '\n', ' ')}\nTarget is {HighlightedTarget.ValueFormatted} and the current value is {highlightedItem.ValueFormatted} {highlightedItem.Units}".TrimStart('\n'), dp);
            }
        }

        public virtual void DrawMouseTooltip(in string name, in string description, DisplayPipeline dp)
        {
            // Draws only in the viewport the mouse callback reports as hovered, so with several
            // viewports the tooltip appears once.
            if (dp.Viewport.Name != MouseCallback.HoverViewportName)
                return;

            if (highlightedItem != null)
            {
                int headerFontSize = (int)(tooltipFontSizeHeader * Scale);
                int descriptionFontSize = (int)(tooltipFontSizeDescription * Scale);
                // The box's top-left sits 5 pixels right of the item rectangle, level with its
                // top. The text starts 10 pixels further in on both axes.
                var p = new Point2d(highlightedItem.Rectangle.X + highlightedItem.Rectangle.Width + 5, highlightedItem.Rectangle.Y);
                var p2 = p + new Point2d(10, 10);
                Rectangle r = dp.Measure2dText(name, p2, false, 0, headerFontSize, FontBar);
                Rectangle r2 = dp.Measure2dText(description, p2, false, 0, descriptionFontSize, FontDescription);

                // Example at Scale 1 with a 120-pixel header and a 180×40 description: width =
                // 180+20 = 200 and height = 11+40+25 = 76.
                int textWidth = Math.Max(r.Width, r2.Width) + 20;
                int textHeight = headerFontSize + Math.Abs(r2.Height) + HORIZONTAL_PADDING;

                // DrawRoundedRectangle takes a center point, so half the size is added. Integer
                // division drops half a pixel on odd sizes.
                dp.DrawRoundedRectangle(new PointF((float)p.X + textWidth / 2, (float)p.Y + textHeight / 2), textWidth, textHeight, 5,
                    Color.Black, 0, Color.FromArgb(200, Color.White));

                dp.Draw2dText(name, Color.Black, p2, false, headerFontSize, FontBar);
                // The description starts below the header by the header font size plus 6 scaled
                // pixels.
                dp.Draw2dText(description, Color.Black, p2 + new Point2d(0, headerFontSize + (int)(6 * Scale)), false, descriptionFontSize, FontDescription);
            }
        }

        /// <summary>
        /// Clears all three hover and selection states. The conduit stops hiding the highlighted
        /// item's objects on the next frame, when PreDrawObjects rebuilds its list.
        /// </summary>
        public void ResetHighlights()
        {
            HighlightedItem = null;
            HighlightedTarget = null;
            SelectedItem = null;
        }

        /// <summary>
        /// Moves the dashboard's top-left to a picked screen point, with Y stored 20 pixels above
        /// it. If the user presses Enter or cancels, it returns false and keeps the old anchor.
        /// </summary>
        public bool SetAnchor()
        {
            Point? anchor = Get2DScreenCoordinates("Set new anchor for dashboard " + Name + "?");
            if (anchor.HasValue)
            {
                this.X = anchor.Value.X;
                this.Y = anchor.Value.Y - 20;
                return true;
            }
            return false;
        }
        public static Point? Get2DScreenCoordinates(string prompt)
        {
            var gp = new GetPoint();
            gp.AcceptNothing(true);
            gp.SetCommandPrompt(prompt); ;
            // True as the second argument of GetPoint.Get asks for a 2D screen point. Any other
            // result, including the Nothing allowed by AcceptNothing, becomes null.
            return gp.Get(false, true) == Rhino.Input.GetResult.Point2d ? gp.Point2d() : (Point?)null;

        }

        public bool IsMouseInside(int mouseX, int mouseY)
        {

            //MouseCallback.Enabled flag is set to true upon entering the highlghted element. but we nee dit to toggle off when model is out
            var isInside = mouseX >= X &&
                mouseX <= X + _widthPerColumn + ((_widthPerColumn + ColumnSpacing) * (columnCount - 1)) + HORIZONTAL_PADDING &&
                mouseY >= Y &&
                mouseY <= Y + _height;

            WL($"Main Rect is X[{X} ..{X + _widthPerColumn + ((_widthPerColumn + ColumnSpacing) * (columnCount - 1)) + HORIZONTAL_PADDING}], Y[{Y} .. {Y + _height}] {(isInside ? "INSIDE" : "OUTSIDE")}");
            // Example: X=20, Y=40, _widthPerColumn=200, one column, _height=300. The mouse is
            // inside when 20≤x≤245 and 40≤y≤340, with the 25-pixel padding added on the right.
            return isInside;
        }

        /// <summary>
        /// The fields are passed as out arguments, so _GetHighlightedItem writes highlightedItem,
        /// selectedItem and highlightedTarget directly, without going through the property setters.
        /// </summary>
        public void UpdateHighlightedItem(in int mouseX, in int mouseY)
        {
            _GetHighlightedItem(in mouseX, in mouseY,
                                out highlightedItem,
                                out selectedItem,
                                out highlightedTarget);
        }

        /// <summary>
        /// Walks items in flattened order, parents before their descendants, and stops at the first
        /// visible item whose Contains reports a hit. Contains also supplies the highlighted and
        /// selected items.
        /// </summary>
        private void _GetHighlightedItem(in int mouseX, in int mouseY, out DashboardItem highlightedItem, out DashboardItem selectedItem, out DashboardTarget target)
        {
            var allItems = GetFlattenedItemList();
            target = null;

            foreach (var item in allItems)
            {
                // Items under a collapsed parent are not hit-tested and keep their PinnedMouseOver
                // flag.
                if (item.Parent == null || item.Parent.ShowChildren)
                {
                    if (item != null && item.Contains(in mouseX, in mouseY, out highlightedItem, out selectedItem))
                    {
                        WL($"UpdateHighlightedItem: inside {item.Name}: mouse x y {mouseX},{mouseY}. Main Rect is " +
                           $"X[{X} ..{X + _widthPerColumn + ((_widthPerColumn + ColumnSpacing) * (columnCount - 1)) + HORIZONTAL_PADDING}], " +
                           $"Y[{Y} .. {Y + _height}], " +
                           $"item rect is [{item.Rectangle.X} .. {item.Rectangle.Width + X}], [{item.Rectangle.Y} .. {item.Rectangle.Y + item.Rectangle.Height}]");
                        // These checks only log, through WL, when a hit item reaches past the
                        // dashboard's hit area. They do not change the outcome.
                        if (item.Rectangle.Y + item.Rectangle.Height > Y + _height)
                        {
                            WL($" - item outside of the dashboard height Item Ymax = {item.Rectangle.Y + item.Rectangle.Height}, db Ymax = {Y + _height}");
                        }
                        if (item.Rectangle.X + item.Rectangle.Width > X + _widthPerColumn + ((_widthPerColumn + ColumnSpacing) * (columnCount - 1)) + HORIZONTAL_PADDING)
                        {
                            WL($" - item outside of the dashboard width. Item Xmax = {item.Rectangle.X + item.Rectangle.Width}, db Xmax = {X + _widthPerColumn + ((_widthPerColumn + ColumnSpacing) * (columnCount - 1)) + HORIZONTAL_PADDING}");
                        }
                        this.selectedItem = selectedItem;
                        this.highlightedItem = highlightedItem;
                        WL($"Selected item is now {this.selectedItem}");
                        if (this.highlightedItem != null)
                        {
                            // The pin flag and the target are worked out only for the item that
                            // was hit.
                            this.highlightedItem.PinnedMouseOver = this.highlightedItem.ContainsPin(in mouseX, in mouseY);
                            target = this.highlightedItem.GetHighlightedTarget(in mouseX, in mouseY);
                        }

                        return;
                    }
                    else
                    {
                        // Visible items tested before the hit clear their pin-hover flag. Items
                        // after the hit are not visited.
                        item.PinnedMouseOver = false;
                    }
                }
            }
            WL("No selection");
            // No visible item holds the mouse, so all three results end null. The target was
            // already cleared at the start.
            highlightedItem = selectedItem = null;
        }

        /// <summary>
        /// Root items go into Items. Child items are added to the parent's Children and get Parent
        /// set, which hit-testing uses to skip collapsed branches.
        /// </summary>
        public void AddItem(DashboardItem item, DashboardItem parent = null)
        {
            if (parent == null)
                Items.Add(item);
            else
            {
                item.Parent = parent;
                parent.Children.Add(item);
            }
        }

        /// <summary>
        /// A lazy iterator, so each enumeration reflects Items as they are at that moment. Each
        /// root is yielded before whatever its GetAll returns, and null entries are skipped at both
        /// levels.
        /// </summary>
        public IEnumerable<DashboardItem> GetFlattenedItemList()
        {
            if (Items == null)
                yield break;
            foreach (var item in Items)
            {
                if (item != null)
                {
                    yield return item;
                    foreach (var child in item.GetAll())
                    {
                        if (child != null)
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Points every item in the tree, at any depth, back to this dashboard.
        /// </summary>
        public virtual void SetOwnerOnItems()
        {
            foreach (var item in GetFlattenedItemList())
            {
                if (item != null)
                {
                    item.OwnerDashboard = this;
                }
            }
        }

        /// <summary>
        /// Does the same copy as the constructor, but on an existing dashboard. MouseCallback, the
        /// conduit, the logo and the ActiveDashboards entry stay as they are, and empty font names
        /// keep the current fonts. The scaled fields pick up the new values on the next
        /// UpdateScales.
        /// </summary>
        public void ImportProperties(DashboardProperties p)
        {
            p = p ?? new DashboardProperties();
            OwnerTag = p.OwnerTag;
            Name = p.Name;
            X = p.X;
            Y = p.Y;
            Width = p.Width;
            Scale = p.Scale;
            FontSize = p.FontSize;
            LineHeight = p.LineHeight;
            Padding = p.Padding;
            HorizontalOffset = p.HorizontalOffset;
            Frame = p.Frame;
            TextVerticalOffset = p.TextVerticalOffset;
            ShowAllViewPorts = p.ShowAllViewPorts;
            ShowTargets = p.ShowTargets;
            BackgroundOpacity = p.BackgroundOpacity;
            ExtraPaddingAfterNested = p.ExtraPaddingAfterNested;

            if (!String.IsNullOrEmpty(p.FontBar))
                FontBar = p.FontBar;
            if (!String.IsNullOrEmpty(p.FontDescription))
                FontDescription = p.FontDescription;
            ShowPinObjects = p.ShowPinObjects;
            BackgroundColorOverride = p.BackgroundColorOverride;
            BackgroundColor = p.BackgroundColor;
        }


        /// <summary>
        /// Combines the configured project name with the word Dashboard.
        /// </summary>
        public override string ToString()
        {
            return $"{ConfigCorePublic.ProjectName} Dashboard";
        }

        // Draws the 2D dashboard in the Overlay/Foreground channels, suppresses
        // highlighted-item source objects in PreDrawObject and includes the items'
        // bounding boxes so zoom-to-extents can reach them.
        public class DashboardConduit : DisplayConduit
        {
            private readonly Dashboard dashboard;
            /// <summary>
            /// Rebuilt in PreDrawObjects each frame and read by PreDrawObject for each Rhino object
            /// drawn in that frame.
            /// </summary>
            private HashSet<Guid> hideIds = new HashSet<Guid>();

            public DashboardConduit(Dashboard dashboard)
            {
                this.dashboard = dashboard;
            }

            // Dashboards reference a host Grasshopper component or no component.
            // Without a component the dashboard always draws; with one it draws only
            // when the component's pinged document is the active canvas document.
            bool keepDrawing()
            {
                if (this.dashboard is null) return false;
                bool hostBound = this.dashboard?.MouseCallback?.Component != null;
                if (!hostBound) return true;

                // Each call re-checks the component's document, so switching the Grasshopper
                // canvas to another document stops drawing at once.
                bool active = this.dashboard.MouseCallback?.Component != null;
                if (active)
                    active = this.dashboard.MouseCallback.Component.OnPingDocument()
                             == Grasshopper.Instances.ActiveCanvas.Document;
                return active;
            }

            /// <summary>
            /// 3D items are drawn here only when UseOverlayChannel3d is true. The 2D overlay path
            /// then runs unless viewport chrome is suppressed.
            /// </summary>
            protected override void DrawOverlay(DrawEventArgs e)
            {
                if (keepDrawing())
                {
                    bool use3d = this.dashboard.UseOverlayChannel3d == true;
                    if (use3d)
                    {
                        this.dashboard.DrawRhino3dItems(e.Display);
                    }
                }

                if (keepDrawing() && !dashboard.SuppressViewportChrome)
                {
                    this.dashboard.DrawDashboardOverlay(e.Display);
                }
            }
            protected override void DrawForeground(DrawEventArgs e)
            {
                // A locked or hidden host component disables the dashboard, which also switches
                // this conduit off through the Enabled setter. It stays off until something
                // assigns Enabled again, such as a DashboardHider restoring a true value.
                if (this.dashboard?.MouseCallback?.Component != null && (this.dashboard.MouseCallback.Component.Locked || this.dashboard.MouseCallback.Component.Hidden))
                    this.dashboard.Enabled = false;

                if (keepDrawing() && e.Display.Viewport is not null && !dashboard.SuppressViewportChrome)
                {
                    this.dashboard.DrawDashboardForeground(e.Display);
                }

                // Line from EtoHoverLineAnchor (screen coords) to the center of the
                // highlighted item's bounding box. WorldToClient projects to client-area
                // pixels; ClientToScreen of the origin converts the anchor to the same space.
                if (dashboard.SuppressViewportChrome)
                {
                    var hi = dashboard.HighlightedItem;
                    if (hi != null && hi.ShowMouseOverLine && dashboard.EtoHoverLineAnchor is Point anchor)
                    {
                        if (hi.UpdateBoundingBox() && hi.Boundingbox is BoundingBox bb)
                        {
                            var rView = Rhino.RhinoDoc.ActiveDoc?.Views?.ActiveView;
                            if (rView is not null && e.Display.Viewport is not null)
                            {
                                var clientPt = e.Display.Viewport.WorldToClient(bb.Center);
                                var clientOrigin = rView.ClientToScreen(Point.Empty);
                                var localAnchor = new Point(anchor.X - clientOrigin.X, anchor.Y - clientOrigin.Y);
                                e.Display.Draw2dLine(localAnchor,
                                                     new Point((int)clientPt.X, (int)clientPt.Y),
                                                     Color.Black, 1.5f);
                            }
                        }
                    }
                }

                DrawRedBox(e);
            }

            /// <summary>
            /// Draws, only when DEBUG is on, the same rectangle that IsMouseInside tests, so the
            /// hit area can be seen.
            /// </summary>
            private void DrawRedBox(DrawEventArgs e)
            {
                if (!dashboard.DEBUG) return;
                var _rectangle = new Rectangle(dashboard.X,
                                               dashboard.Y,
                                               dashboard._widthPerColumn +
                                               (dashboard._widthPerColumn + dashboard.ColumnSpacing) * (dashboard.columnCount - 1) +
                                               HORIZONTAL_PADDING,
                                               dashboard._height);

                e.Display.Draw2dRectangle(_rectangle, Color.Red, 2, Color.Red);
            }

            /// <summary>
            /// Here only locking, not hiding, disables the dashboard. The hide list is then
            /// refreshed so PreDrawObject sees the current pin and hover state.
            /// </summary>
            protected override void PreDrawObjects(DrawEventArgs e)
            {
                if (this.dashboard?.MouseCallback?.Component != null && this.dashboard.MouseCallback.Component.Locked)
                    this.dashboard.Enabled = false;

                SetHideIds();
            }

            protected override void PreDrawObject(DrawObjectEventArgs e)
            {
                // Rhino skips drawing any object whose Id is in the set for this frame.
                if (hideIds.Contains(e.RhinoObject.Id))
                    e.DrawObject = false;
                base.PreDrawObject(e);
            }

            // Collect Rhino object Ids to suppress in PreDrawObject for pinned and
            // highlighted items.
            private void SetHideIds()
            {
                var ids = new List<Guid>();
                if (dashboard.ShowPinObjects)
                {
                    foreach (var item in dashboard.GetFlattenedItemList())
                    {
                        if (item == null) continue;
                        // Only AlwaysOn pins hide their source objects. OnWhenNoChildrenActive
                        // pins do not.
                        if (dashboard.ShowPinObjects && item.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn)
                        {
                            if (!item.Draw3dOnlyWhenExpanded || item.ShowChildren)
                                ids.AddRange(item.NoDrawGuids);
                        }
                    }
                }
                // The hovered item's listed objects are hidden too, whether or not pins are shown.
                if (dashboard.highlightedItem != null && dashboard.highlightedItem.NoDrawGuids != null)
                    ids.AddRange(dashboard.highlightedItem.NoDrawGuids);
                // The set is replaced rather than added to, so objects reappear as soon as hover
                // or pin state stops listing them.
                hideIds = ids.ToHashSet();
            }

            /// <summary>
            /// Default path for 3D previews, used after Rhino draws its objects whenever
            /// UseOverlayChannel3d is not true.
            /// </summary>
            protected override void PostDrawObjects(DrawEventArgs e)
            {
                if (keepDrawing())
                {
                    bool use3d = this.dashboard?.UseOverlayChannel3d == true;
                    if (!use3d)
                    {
                        this.dashboard.DrawRhino3dItems(e.Display);
                    }
                }
                base.PostDrawObjects(e);
            }

            // Include the items' bounding boxes so ZoomToObjects() covers them.
            protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
            {
                // A disabled dashboard adds nothing to the view extents.
                if (!dashboard.Enabled) return;

                // Starts Unset, and the box is included only if the union of the items' boxes ends
                // up valid.
                BoundingBox bb = BoundingBox.Unset;
                var items = dashboard.GetFlattenedItemList();
                if (items == null) return;

                foreach (var item in items)
                {
                    if (item == null) continue;
                    if (item.UpdateBoundingBox() && item.Boundingbox is BoundingBox ibb)
                        bb.Union(ibb);
                }

                if (bb.IsValid)
                    e.IncludeBoundingBox(bb);
            }



        }




        // Dashboard Manipulation
        public class DashboardHider : IDisposable
        {
            /// <summary>
            /// Maps each dashboard to the Enabled value it had before hiding.
            /// </summary>
            private Dictionary<Dashboard, bool> dashboards;

            public DashboardHider()
            {
                dashboards = new Dictionary<Dashboard, bool>();
                // Works on a copy of the static list. Dashboards created while the hider exists
                // are not in the map and are not touched on Dispose.
                foreach (var db in ActiveDashboards.ToList())
                {
                    dashboards.Add(db, db.Enabled);
                    db.Enabled = false;
                }
            }

            /// <summary>
            /// Restores each saved value. Dashboards that were on are switched back on, which also
            /// turns their conduits and mouse callbacks back on.
            /// </summary>
            public void Dispose()
            {
                foreach (var info in dashboards)
                {
                    info.Key.Enabled = info.Value;
                }
            }

        }
    }
}

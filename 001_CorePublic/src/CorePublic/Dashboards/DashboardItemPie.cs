/*
 * Draws a dashboard item as a ring diagram whose segments come from the values of its nested
 * items. Changing NestedItems or FullWidth rebuilds the segment meshes in WorldXY through
 * UpdateMesh. DrawItem sets FullWidth from the dashboard column width, converts those meshes from
 * pixel size to world units and places them on a plane near the far clipping plane at a screen
 * position, then draws each label. Each label gets an enlarged hit rectangle in NestedItems order,
 * so Contains can map a rectangle index back to the hovered nested item. FromAnother builds a pie
 * from any existing item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace RENLAVIA.CorePublic.Dashboards;

public class DashboardItemPie : DashboardItem
{
    private List<DashboardItem> _nestedItems;
    public List<DashboardItem> NestedItems
    {
        get => _nestedItems;
        set
        {
            // Compares by reference, so adding to or removing from the same list in place does not
            // rebuild the meshes.
            if (_nestedItems != value)
            {
                _nestedItems = value;
                UpdateMesh();
            }
        }
    }
    public Arc Arc { get; set; }

    public double Thickness;
    private Plane cPlane;
    private DashboardCircleDiagram cDiagram;
    private double _fullWidth;
    public double FullWidth
    {
        get => _fullWidth;
        set
        {
            // DrawItem assigns this on every frame, so the exact comparison means meshes are
            // rebuilt only when the computed width changes.
            if (_fullWidth != value)
            {
                _fullWidth = value;
                UpdateMesh();
            }
        }
    }

    public override void ResetHitRectangle()
    {
        if (Children != null)
        {
            foreach (DashboardItem child in Children)
            {
                child.ResetHitRectangle();
            }
        }
        if (HitRectangles != null)
        {
            // Overwrites entries instead of clearing them, so the count and index match with
            // NestedItems that Contains relies on stay intact.
            for (int i = 0; i < HitRectangles.Count; i++)
            {
                HitRectangles[i] = DefaultRectangle;
            }
        }
    }

    /// <summary>
    /// One rectangle per nested item label, where index i belongs to NestedItems[i]; rebuilt on
    /// every DrawItem.
    /// </summary>
    public List<Rectangle> HitRectangles { get; set; } = new();

    public List<double> dbValues = new();
    /// <summary>
    /// Untransformed segment meshes in WorldXY, one per diagram brep; DisplayMesh holds their
    /// screen-placed copies for the current frame.
    /// </summary>
    public List<Mesh> DiagramMesh = new();
    private List<Mesh> DisplayMesh = new();

    public DashboardItemPie(string name, string description, double minValue, double maxValue, double value, bool showChildren = true,
        Color? color = null, Color? textColor = null, int? priority = null, string units = "", int? digits = null,
        DashboardItem parent = null, List<DashboardItem> nestedItems = null)
        : base(name, description, minValue, maxValue, value, showChildren, color, textColor, priority, units, digits, parent)
    {
        // FullWidth is still 0 here, so the setter's UpdateMesh builds nothing until the first
        // draw assigns a width.
        NestedItems = nestedItems;
    }

    public DashboardItemPie() { }

    public static DashboardItemPie FromAnother(DashboardItem inheritedItem, string name = "", string description = "",
        double? minValue = null, double? maxValue = null,
        double? value = null, bool? showChildren = null,
        Color? color = null, Color? textColor = null, int? priority = null, DashboardItem parent = null,
        List<IGH_GeometricGoo> geometries = null, List<Guid> guids = null)
    {
        //return the new pie item

        DashboardItemPie newItem = new()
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
            AssociatedGeometry = geometries ?? inheritedItem.AssociatedGeometry,
            RhinoGuids = guids ?? inheritedItem.RhinoGuids,
            Parent = parent ?? inheritedItem.Parent
        };

        // With CapMinMax the range widens to include Value, e.g. Value 120 with MaxValue 100 gives
        // MaxValue 120; otherwise the range is kept.
        newItem.MinValue = inheritedItem.CapMinMax ? (newItem.Value < newItem.MinValue ? newItem.Value : newItem.MinValue) : newItem.MinValue;
        newItem.MaxValue = inheritedItem.CapMinMax ? (newItem.Value > newItem.MaxValue ? newItem.Value : newItem.MaxValue) : newItem.MaxValue;

        // Only an explicitly passed parent gets the new item in its Children; a parent taken from
        // the source item is assigned but not registered.
        if (parent != null)
        {
            parent.Children.Add(newItem);
            newItem.NestedDepth = parent.NestedDepth + 1;
        }
        if (inheritedItem.Targets.Count > 0)
        {
            newItem.Targets = inheritedItem.Targets.Select(t => t.Duplicate()).ToList();
        }

        // inherit nested items if the inherited item is a DashboardItemPie
        if (inheritedItem is DashboardItemPie pieItem)
        {
            // Assigns the same list reference, so both pies share their nested items.
            newItem.NestedItems = pieItem.NestedItems;
        }
        // Guarantees a non-null list for DrawItem and UpdateMesh.
        newItem.NestedItems ??= new List<DashboardItem>();

        return newItem;
    }

    public override bool Contains(in int mouseX, in int mouseY, out DashboardItem hoveredItem, out DashboardItem selectedItem)
    {
        hoveredItem = null;
        selectedItem = this;
        // selectedItem is always this pie; hoveredItem is the nested item whose label rectangle is
        // hit, otherwise the pie itself.
        if (Rectangle.Contains(mouseX, mouseY) && HitRectangles != null)
        {
            for (int i = 0; i < HitRectangles.Count; i++)
            {
                if (HitRectangles[i].Contains(mouseX, mouseY))
                {
                    hoveredItem = NestedItems[i];
                    return true;
                }
            }
            hoveredItem = this;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void DrawItem(ref Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset = 0)
    {
        bool isActiveViewport = dp.Viewport.Name == dashboard.MouseCallback.HoverViewportName;
        bool isSelected = dashboard.SelectedItem == this;


        //if no nested, return
        if (NestedItems == null)
        {
            return;
        }


        // Must run before cDiagram and DiagramMesh are read, since the setter rebuilds them.
        // Example: column width 300, indent 10, scale 1 gives 140, a ring of radius 70 and
        // thickness 20.
        FullWidth = (dashboard._widthPerColumn / 2 - indentOffset) * dashboard.Scale;
        var moveDown = new Vector2d(FullWidth, dashboard._lineHeight + dashboard._padding + FullWidth / 2);
        anchor += moveDown;

        var vp = dp.Viewport;
        cPlane = vp.ConstructionPlane();


        //we deduce the distance between the near plane and the far plane and write a point back from far plane by 0.1
        vp.GetFrustumNearPlane(out var nearPlane);
        vp.GetFrustumFarPlane(out var farPlane);
        // A point 10% of the way from the far plane origin toward the near plane keeps the drawn
        // mesh inside the view frustum.
        var midPoint = new Line(farPlane.Origin, nearPlane.Origin).PointAt(0.1);
        var bounds = vp.Bounds;
        var bottomLeftPointOfScreen = new Vector3d(anchor.X + FullWidth / 2, anchor.Y + FullWidth / 2, 0);

        farPlane.Origin = midPoint;
        // scaleup is pixels per world unit at that depth; its inverse converts the pixel-sized
        // diagram into world units.
        vp.GetWorldToScreenScale(farPlane.Origin, out var scaleup);

        var scaledown = 1 / scaleup;
        // Turns the screen pixel into plane coordinates measured from the view centre; Y is
        // negated because screen Y grows downward.
        var bottomLeftoffset = farPlane.PointAt((-bounds.Width / 2 + bottomLeftPointOfScreen.X) / scaleup,
            (bounds.Height / 2 - bottomLeftPointOfScreen.Y) / scaleup);
        farPlane.Origin = bottomLeftoffset;

        // A square of twice FullWidth, lifted by one line height plus padding so the row above the
        // ring also counts for hit testing.
        Rectangle = new Rectangle((int)(anchor.X - FullWidth / 2), (int)(anchor.Y - FullWidth / 2 - (dashboard._lineHeight + dashboard._padding)), (int)(FullWidth * 2), (int)(FullWidth * 2));

        DisplayMesh.Clear();
        List<Point3d> originalTextPoints = cDiagram.GetTextPoints();
        List<Point2d> transformedTextPoints = new();
        for (int i = 0; i < DiagramMesh.Count; i++)
        {
            var mesh = DiagramMesh[i].DuplicateMesh();
            // Scaling about the origin happens before the basis change, so size is set in WorldXY
            // and the pie then lands at the screen spot on farPlane.
            var t = Transform.Scale(Point3d.Origin, scaledown * dashboard.Scale);
            mesh.Transform(t);

            var moveToPlane = Transform.ChangeBasis(farPlane, Plane.WorldXY);

            mesh.Transform(moveToPlane);
            DisplayMesh.Add(mesh);

            var copiedTextPoint = originalTextPoints[i];
            // Label positions stay in screen pixels: the diagram's text points are only offset by
            // the pie's screen position.
            var transformedPoint = new Point2d(copiedTextPoint.X + bottomLeftPointOfScreen.X, copiedTextPoint.Y + bottomLeftPointOfScreen.Y);
            transformedTextPoints.Add(transformedPoint);


        }
        HitRectangles.Clear();
        DrawExpandCross(anchor, dashboard, dp, indentOffset, isActiveViewport, isSelected);

        // Indexes DisplayMesh and the text points by nested item index, relying on the diagram
        // yielding one brep and one text point per value.
        for (int i = 0; i < NestedItems.Count; i++)
        {
            DisplayMaterial material = new DisplayMaterial(NestedItems[i].Color);
            dp.DrawMeshShaded(DisplayMesh[i], material);

            DrawText(transformedTextPoints[i], dashboard, dp, indentOffset, NestedItems[i].Name);

            var textbox = dp.Measure2dText(NestedItems[i].Name, transformedTextPoints[i], true, 0, dashboard.FontSize, "Arial Rounded MT Bold");
            // Triples the measured label width and uses three font sizes of height around the text
            // to give a larger hover target.
            var increasedsize = new Rectangle(textbox.X - textbox.Width, textbox.Y - dashboard.FontSize, textbox.Width * 3, dashboard.FontSize * 3);
            HitRectangles.Add(increasedsize);
        }

        // Removes the temporary offset and advances Y by the ring height, e.g. FullWidth 140 moves
        // the next item 280 pixels down.
        anchor -= moveDown;
        anchor.Y += FullWidth * 2;

    }

    public virtual void DrawText(Point2d anchor, Dashboard dashboard, DisplayPipeline dp, int indentOffset, string text)
    {
        Color outlineColor = Color.FromArgb(100, Color.Black);
        System.Drawing.Color[] colors = { outlineColor, outlineColor, outlineColor, outlineColor, TextColor };
        int[] xs = { -1, 1, -1, 1, 0 };
        int[] ys = { 1, -1, -1, 1, 0 };

        // The start index sets how many outline passes precede the text: white starts at 3 for one
        // offset outline, R+G+B at most 315 starts at 4 for none, other colours draw all four
        // diagonal outlines. Example: (100,100,100) sums to 300 and draws text only.
        for (var i = TextColor == Color.White ? 3 : (TextColor.R + TextColor.G + TextColor.B) <= 315 ? 4 : 0; i < colors.Length; i++)
        {
            dp.Draw2dText(text, colors[i], anchor + new Point2d(xs[i] + 3 + indentOffset + dashboard._frame, (int)(dashboard._lineHeight / 2d - dashboard._fontSize / 2d) + 2 + dashboard._textVerticalOffset + ys[i]), true, dashboard._fontSize, dashboard.FontBar);
        }
    }

    public void UpdateMesh()
    {
        // Skipped while the width is 0, which holds until the first DrawItem.
        if (FullWidth != 0)
        {
            dbValues.Clear();

            for (int i = 0; i < NestedItems.Count; i++)
            {
                dbValues.Add(NestedItems[i].Value);
            }
            // Ring thickness is one seventh of the width, and the radius is half the width.
            Thickness = FullWidth / 7;

            cDiagram = new DashboardCircleDiagram(FullWidth / 2, Thickness, Plane.WorldXY, dbValues);
            var diagram = cDiagram.GetDiagram();
            MeshingParameters mp = new MeshingParameters()
            {
                MaximumEdgeLength = (0.5).ToMeter(),
                MinimumEdgeLength = (0.5).ToMeter()
            };

            DiagramMesh.Clear();
            foreach (Brep brep in diagram)
            {
                // A null brep still adds an empty mesh so DiagramMesh indices keep matching the
                // values; only the first surface of each brep is meshed.
                Mesh mesh = brep == null ? new Mesh() : Mesh.CreateFromSurface(brep.Surfaces[0], mp);
                DiagramMesh.Add(mesh);
            }
        }
    }
}

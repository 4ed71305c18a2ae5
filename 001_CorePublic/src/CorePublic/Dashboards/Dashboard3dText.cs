using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// A text placed in 3d: given to a dashboard item as associated geometry, it is drawn with the item's preview.
/// </summary>
public class Dashboard3dText : GH_GeometricGoo<Text3d>
{
    public Color Color { get; }

    // a size that isn't positive is no size given: the text takes Rhino's default height
    public Dashboard3dText(string text, Plane plane, Color color, double size) : base(new Text3d(text, plane, size > 0 ? size : new Text3d(text).Height))
    {
        Color = color;
    }

    public string Text => Value.Text;
    public Text3d Text3d => Value;

    public void Draw(DisplayPipeline dp) => dp.Draw3dText(Text3d, Color);

    // the text as an entity in the given plane, for its extents and placement
    private TextEntity Entity(Plane plane) => new TextEntity { PlainText = Text, Plane = plane, TextHeight = Text3d.Height };

    // the text stands on its plane's origin, so the entity hangs from one text height above it
    public override BoundingBox Boundingbox
    {
        get
        {
            var top = Text3d.TextPlane;
            top.Origin += top.YAxis * Text3d.Height;
            return Entity(top).GetBoundingBox(true);
        }
    }

    /// <summary>
    /// The stored height is passed on, so a copy keeps it even when the original took Rhino's
    /// default.
    /// </summary>
    public override IGH_GeometricGoo DuplicateGeometry() => new Dashboard3dText(Text, Text3d.TextPlane, Color, Text3d.Height);

    public override IGH_GeometricGoo Transform(Transform xform)
    {
        var entity = Entity(Text3d.TextPlane);
        entity.Transform(xform);
        // The height scales by how far the transform stretches the plane's Y axis: a uniform scale
        // by 2 doubles it, and a stretch perpendicular to that axis leaves it unchanged.
        return new Dashboard3dText(Text, entity.Plane, Color, Text3d.Height * (xform * Text3d.TextPlane.YAxis).Length);
    }

    public override string TypeName => "Dashboard 3d Text";
    public override string TypeDescription => "A 3d text shown with a dashboard item";
    public override string ToString() => $"Dashboard 3d Text: {Text}";
}

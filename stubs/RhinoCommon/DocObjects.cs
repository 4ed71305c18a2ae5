// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): the objects of the stand-in
// document (attributes, selection, text objects), layers, materials, fonts and their enums.
using System;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1
    }

    public enum ObjectPlotColorSource
    {
        PlotColorFromLayer = 0,
        PlotColorFromObject = 1
    }

    public enum TextHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public enum TextVerticalAlignment
    {
        Top = 0,
        Middle = 3
    }

    public class ObjectAttributes
    {
        public string Name { get; set; }
        public Guid ObjectId { get; internal set; }
        public int LayerIndex { get; set; }
        public ObjectColorSource ColorSource { get; set; }
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectPlotColorSource PlotColorSource { get; set; }
        public Color PlotColor { get; set; } = Color.Black;
        public int DisplayOrder { get; set; }
        public Render.RenderMaterial RenderMaterial { get; set; }

        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        private bool selected;

        internal RhinoObject(RhinoDoc document, GeometryBase geometry, ObjectAttributes attributes)
        {
            Document = document;
            Geometry = geometry;
            Attributes = attributes;
        }

        internal RhinoDoc Document { get; }
        public Guid Id => Attributes.ObjectId;
        public ObjectAttributes Attributes { get; }
        public GeometryBase Geometry { get; }

        // 0: not selected, 2: selected as a whole (Rhino's persistent selection).
        public int IsSelected(bool checkSubObjects) => selected ? 2 : 0;

        // Raises RhinoDoc.SelectObjects / DeselectObjects when the state changes.
        public int Select(bool on)
        {
            if (selected != on)
            {
                selected = on;
                RhinoDoc.RaiseSelection(on, new[] { this });
            }
            return 1;
        }

        // Geometry is edited in place, so committing only asks the views to show it.
        public bool CommitChanges()
        {
            Document.Views.Redraw();
            return true;
        }

        internal Color DisplayColor => selected ? Color.Yellow
            : Attributes.ColorSource == ObjectColorSource.ColorFromObject ? Attributes.ObjectColor
            : Document.Layers[Math.Max(0, Math.Min(Attributes.LayerIndex, Document.Layers.Count - 1))].Color;
    }

    public class TextObject : RhinoObject
    {
        internal TextObject(RhinoDoc document, TextEntity geometry, ObjectAttributes attributes) : base(document, geometry, attributes) { }

        public TextEntity TextGeometry => (TextEntity)Geometry;

        // Bottom left, bottom right, top right, top left.
        public Point3d[] GetTextCorners(Display.RhinoViewport viewport) => TextGeometry.Corners();
    }

    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoObject[] objects)
        {
            RhinoObjects = objects;
        }

        public RhinoObject[] RhinoObjects { get; }
    }

    public class RhinoDeselectAllObjectsEventArgs : EventArgs
    {
        internal RhinoDeselectAllObjectsEventArgs(int count)
        {
            ObjectCount = count;
        }

        public int ObjectCount { get; }
    }

    public class Layer
    {
        internal Tables.LayerTable Table;

        public string Name { get; set; }
        public Color Color { get; set; } = Color.Black;
        public Guid ParentLayerId { get; set; }
        public Guid Id { get; internal set; }
        internal int Index { get; set; } = -1;

        // The names from the top-level layer down, joined with "::".
        internal string FullPath
        {
            get
            {
                var parent = Table?.Items.FirstOrDefault(l => l.Id == ParentLayerId && ParentLayerId != Guid.Empty);
                return parent == null ? Name : parent.FullPath + "::" + Name;
            }
        }
    }

    public class Material
    {
        public string Name { get; set; }
        public Color DiffuseColor { get; set; } = Color.White;
        public double Transparency { get; set; }
        public double Shine { get; set; }

        public Render.RenderMaterial RenderMaterial => new Render.RenderMaterial(this);
    }

    public class Font
    {
        public enum FontWeight
        {
            Normal = 4
        }

        public enum FontStyle
        {
            Upright = 1
        }

        /// <summary>
        /// Only the family name is kept: weight, style, underline and strikethrough are dropped
        /// here. RhinoCommon's Font keeps them and reports them through its properties.
        /// </summary>
        public Font(string familyName, FontWeight weight, FontStyle style, bool underlined, bool strikethrough)
        {
            EnglishFaceName = familyName;
        }

        public string EnglishFaceName { get; }

        public static string[] AvailableFontFaceNames()
        {
            using (var fonts = new System.Drawing.Text.InstalledFontCollection())
                return fonts.Families.Select(f => f.Name).OrderBy(n => n).ToArray();
        }
    }
}

namespace Rhino.Render
{
    // A document material made from a plain material.
    public class RenderMaterial
    {
        internal RenderMaterial(DocObjects.Material material)
        {
            Material = material;
        }

        internal DocObjects.Material Material { get; }
    }
}

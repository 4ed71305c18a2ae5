// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): previews and baking: how
// objects draw into the Rhino views (through a display conduit of the host) and bake into the Rhino document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewArgs
    {
        GH_Document Document { get; }
        DisplayPipeline Display { get; }
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportMeshes(IGH_PreviewArgs args);
        void DrawViewportWires(IGH_PreviewArgs args);
    }

    public interface IGH_BakeAwareObject
    {
        bool IsBakeCapable { get; }
        void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids);
        void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids);
    }

    /// <summary>A component previews what its geometry outputs hold.</summary>
    public abstract partial class GH_Component
    {
        public virtual bool IsPreviewCapable => Params.Output.OfType<IGH_PreviewObject>().Any();

        public virtual BoundingBox ClippingBox =>
            Params.Output.OfType<IGH_PreviewObject>().Select(p => p.ClippingBox).Where(b => b.IsValid).DefaultIfEmpty(BoundingBox.Empty).Aggregate(BoundingBox.Union);

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (var output in Params.Output.OfType<IGH_PreviewObject>())
            {
                output.DrawViewportMeshes(args);
            }
        }

        public virtual void DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (var output in Params.Output.OfType<IGH_PreviewObject>())
            {
                output.DrawViewportWires(args);
            }
        }
    }

    public abstract partial class GH_Param<T>
    {
        /// <summary>
        /// One fixed colour serves every object here, whatever its selection state. Grasshopper
        /// draws selected objects in a separate selection colour.
        /// </summary>
        private static readonly Color PreviewColour = Color.FromArgb(150, 0, 0);

        protected BoundingBox Preview_ComputeClippingBox() =>
            m_data.OfType<IGH_GeometricGoo>().Select(g => g.Boundingbox).Where(b => b.IsValid).DefaultIfEmpty(BoundingBox.Empty).Aggregate(BoundingBox.Union);

        /// <summary>Shades the meshes, breps and surfaces this parameter holds.</summary>
        protected void Preview_DrawMeshes(IGH_PreviewArgs args)
        {
            var material = new DisplayMaterial(PreviewColour) { Transparency = 0.4 };
            foreach (var goo in m_data)
            {
                switch (goo)
                {
                    case GH_Mesh mesh when mesh.IsValid:
                        args.Display.DrawMeshShaded(mesh.Value, material);
                        break;
                    case GH_Brep brep when brep.IsValid:
                        args.Display.DrawBrepShaded(brep.Value, material);
                        break;
                    case GH_Surface surface when surface.IsValid:
                        args.Display.DrawBrepShaded(surface.Value, material);
                        break;
                }
            }
        }

        /// <summary>Draws the edges, curves, lines and points this parameter holds.</summary>
        protected void Preview_DrawWires(IGH_PreviewArgs args)
        {
            foreach (var goo in m_data)
            {
                switch (goo)
                {
                    case GH_Mesh mesh when mesh.IsValid:
                        args.Display.DrawMeshWires(mesh.Value, PreviewColour);
                        break;
                    case GH_Brep brep when brep.IsValid:
                        args.Display.DrawBrepWires(brep.Value, PreviewColour);
                        break;
                    case GH_Surface surface when surface.IsValid:
                        args.Display.DrawBrepWires(surface.Value, PreviewColour);
                        break;
                    case GH_Curve curve when curve.IsValid:
                        args.Display.DrawCurve(curve.Value, PreviewColour, 1);
                        break;
                    case GH_Line line:
                        args.Display.DrawLine(line.Value, PreviewColour, 1);
                        break;
                    case GH_Point point:
                        args.Display.DrawPoint(point.Value);
                        break;
                }
            }
        }
    }

    /// <summary>Draws, in every Rhino frame, the previews of the objects of the document on the active canvas.</summary>
    internal class GH_PreviewConduit : DisplayConduit
    {
        private class Args : IGH_PreviewArgs
        {
            public GH_Document Document { get; set; }
            public DisplayPipeline Display { get; set; }
        }

        private static IEnumerable<IGH_PreviewObject> Previewed(GH_Document doc) =>
            doc == null || doc.PreviewMode == GH_PreviewMode.Disabled ? Enumerable.Empty<IGH_PreviewObject>()
            : doc.Objects.OfType<IGH_PreviewObject>().Where(p => !p.Hidden && !(p is IGH_ActiveObject a && a.Locked));

        protected override void CalculateBoundingBox(CalculateBoundingBoxEventArgs e)
        {
            foreach (var obj in Previewed(Instances.ActiveCanvas?.Document))
            {
                var box = obj.ClippingBox;
                if (box.IsValid)
                {
                    e.IncludeBoundingBox(box);
                }
            }
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            var doc = Instances.ActiveCanvas?.Document;
            var args = new Args { Document = doc, Display = e.Display };
            foreach (var obj in Previewed(doc).ToList())
            {
                if (doc.PreviewMode == GH_PreviewMode.Shaded)
                {
                    obj.DrawViewportMeshes(args);
                }
                obj.DrawViewportWires(args);
            }
        }
    }
}

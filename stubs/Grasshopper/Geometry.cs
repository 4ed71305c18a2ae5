// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): geometric goo (points, lines,
// curves, meshes, breps, surfaces, planes) over the RhinoCommon stand-in, the geometry parameters that
// preview them, and the conversions to and from Rhino geometry.
using System;
using System.Linq;
using GH_IO.Serialization;
using GH_IO.Types;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
        bool IsReferencedGeometry { get; }
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T internal_data) : base(internal_data)
        {
        }

        public abstract BoundingBox Boundingbox { get; }

        /// <summary>The id of the Rhino object this geometry was referenced from (empty when none).</summary>
        public Guid ReferenceID { get; set; }

        public bool IsReferencedGeometry => ReferenceID != Guid.Empty;
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public override IGH_Goo Duplicate() => DuplicateGeometry();

        protected IGH_GeometricGoo Referenced(GH_GeometricGoo<T> copy)
        {
            copy.ReferenceID = ReferenceID;
            return copy;
        }

        // Points move as the ends of a curve would.
        internal static Line Apply(Transform xform, Line line)
        {
            var curve = line.ToNurbsCurve();
            curve.Transform(xform);
            return new Line(curve.PointAtStart, curve.PointAtEnd);
        }
    }

    /// <summary>Goo around Rhino geometry objects: bounding box, duplicate and transform are the object's own.</summary>
    public abstract class GH_GeometryBaseGoo<T> : GH_GeometricGoo<T> where T : GeometryBase
    {
        protected GH_GeometryBaseGoo()
        {
        }

        protected GH_GeometryBaseGoo(T geometry) : base(geometry)
        {
        }

        public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override bool IsValid => m_value?.IsValid == true;
        public override string TypeDescription => "Rhino " + TypeName.ToLowerInvariant();
        protected abstract GH_GeometryBaseGoo<T> Wrap(T geometry);

        public override IGH_GeometricGoo DuplicateGeometry() => Referenced(Wrap((T)m_value?.Duplicate()));

        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var copy = (T)m_value?.Duplicate();
            copy?.Transform(xform);
            return Wrap(copy);
        }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point()
        {
        }

        public GH_Point(Point3d point) : base(point)
        {
        }

        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
        public override IGH_GeometricGoo DuplicateGeometry() => Referenced(new GH_Point(m_value));
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Point(Apply(xform, new Line(m_value, m_value)).From);

        public override bool Write(GH_IWriter writer)
        {
            writer.SetPoint3D("Coordinate", new GH_Point3D(m_value.X, m_value.Y, m_value.Z));
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            var point = reader.Items.FirstOrDefault(i => i.Name == "Coordinate")?._point3d;
            m_value = point.HasValue ? new Point3d(point.Value.x, point.Value.y, point.Value.z) : m_value;
            return point.HasValue;
        }
    }

    public class GH_Line : GH_GeometricGoo<Line>
    {
        public GH_Line()
        {
        }

        public GH_Line(Line line) : base(line)
        {
        }

        public override string TypeName => "Line";
        public override string TypeDescription => "A straight line segment";
        public override BoundingBox Boundingbox => BoundingBox.Union(new BoundingBox(m_value.From, m_value.From), new BoundingBox(m_value.To, m_value.To));
        public override IGH_GeometricGoo DuplicateGeometry() => Referenced(new GH_Line(m_value));
        public override IGH_GeometricGoo Transform(Transform xform) => new GH_Line(Apply(xform, m_value));
    }

    public class GH_Curve : GH_GeometryBaseGoo<Curve>
    {
        public GH_Curve()
        {
        }

        public GH_Curve(Curve curve) : base(curve)
        {
        }

        public override string TypeName => "Curve";
        protected override GH_GeometryBaseGoo<Curve> Wrap(Curve geometry) => new GH_Curve(geometry);
    }

    public class GH_Mesh : GH_GeometryBaseGoo<Mesh>
    {
        public GH_Mesh()
        {
        }

        public GH_Mesh(Mesh mesh) : base(mesh)
        {
        }

        public override string TypeName => "Mesh";
        protected override GH_GeometryBaseGoo<Mesh> Wrap(Mesh geometry) => new GH_Mesh(geometry);
    }

    public class GH_Brep : GH_GeometryBaseGoo<Brep>
    {
        public GH_Brep()
        {
        }

        public GH_Brep(Brep brep) : base(brep)
        {
        }

        public override string TypeName => "Brep";
        protected override GH_GeometryBaseGoo<Brep> Wrap(Brep geometry) => new GH_Brep(geometry);
    }

    /// <summary>A single surface, kept (as in the host) as a brep of one face.</summary>
    public class GH_Surface : GH_GeometryBaseGoo<Brep>
    {
        public GH_Surface()
        {
        }

        public GH_Surface(Brep brep) : base(brep)
        {
        }

        public override string TypeName => "Surface";
        protected override GH_GeometryBaseGoo<Brep> Wrap(Brep geometry) => new GH_Surface(geometry);

        public override bool CastFrom(object source)
        {
            if (GH_Convert.TryCast(source, typeof(Surface), out var surface))
            {
                m_value = Brep.CreateFromSurface((Surface)surface);
                return true;
            }
            return base.CastFrom(source);
        }
    }

    /// <summary>
    /// Derives from plain goo in this stub, so a plane has no bounding box, transform or reference
    /// id here; in Grasshopper GH_Plane is geometric goo.
    /// </summary>
    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane()
        {
        }

        public GH_Plane(Plane plane) : base(plane)
        {
        }

        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override IGH_Goo Duplicate() => new GH_Plane(m_value);
    }
}

namespace Grasshopper.Kernel
{
    public static partial class GH_Convert
    {
        /// <summary>
        /// Only points, lines, curves, meshes, breps and surfaces are converted in this stub, and
        /// any other value gives null; Grasshopper's converter also accepts further types such as
        /// planes, circles, arcs and boxes.
        /// </summary>
        public static IGH_GeometricGoo ToGeometricGoo(object data)
        {
            switch (data)
            {
                case IGH_GeometricGoo goo:
                    return goo;
                case Point3d point:
                    return new GH_Point(point);
                case Line line:
                    return new GH_Line(line);
                case Curve curve:
                    return new GH_Curve(curve);
                case Mesh mesh:
                    return new GH_Mesh(mesh);
                case Brep brep:
                    return new GH_Brep(brep);
                case Surface surface:
                    return new GH_Surface(Brep.CreateFromSurface(surface));
            }
            return null;
        }

        /// <summary>The Rhino geometry object behind goo or a value (a line becomes a curve).</summary>
        public static GeometryBase ToGeometryBase(object data)
        {
            data = data is IGH_Goo goo ? goo.ScriptVariable() : data;
            return data is Line line ? line.ToNurbsCurve() : data as GeometryBase;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>, IGH_PreviewObject
    {
        public Param_Geometry() : base("Geometry", "Geo", "Contains a collection of generic geometry", "Params", "Geometry")
        {
        }

        public override Guid ComponentGuid => new Guid("539ae836-236f-4650-9adc-c6ae3c33e114");
        public bool Hidden { get; set; }
        public bool IsPreviewCapable => true;
        public Rhino.Geometry.BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);
        public void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
    }

    public class Param_Mesh : GH_PersistentParam<GH_Mesh>, IGH_PreviewObject
    {
        public Param_Mesh() : base("Mesh", "M", "Contains a collection of polygon meshes", "Params", "Geometry")
        {
        }

        public override Guid ComponentGuid => new Guid("8b179026-1b03-42de-a0fc-2606de61e13e");
        public bool Hidden { get; set; }
        public bool IsPreviewCapable => true;
        public Rhino.Geometry.BoundingBox ClippingBox => Preview_ComputeClippingBox();
        public void DrawViewportMeshes(IGH_PreviewArgs args) => Preview_DrawMeshes(args);
        public void DrawViewportWires(IGH_PreviewArgs args) => Preview_DrawWires(args);
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", "Params", "Geometry")
        {
        }

        public override Guid ComponentGuid => new Guid("942613f0-c89a-43c7-9eb8-8267847b5ebb");
    }
}

// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): geometry objects (the common
// base, polylines and curves, hatches, text entities and text dots) that transform and measure themselves.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino.Collections
{
    public class Point3dList : List<Rhino.Geometry.Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Rhino.Geometry.Point3d> points) : base(points) { }
    }
}

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        // Whether the object holds enough to be used (a mesh with faces on its vertices, a curve with two points...).
        public virtual bool IsValid => true;
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase : Runtime.CommonObject
    {
        /// <summary>
        /// Reports success on every call, whereas RhinoCommon returns false when a transform cannot
        /// be applied.
        /// </summary>
        public bool Transform(Transform xform)
        {
            ApplyTransform(xform);
            return true;
        }

        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));

        public abstract BoundingBox GetBoundingBox(bool accurate);

        public GeometryBase Duplicate()
        {
            var copy = (GeometryBase)MemberwiseClone();
            copy.CopyInternals();
            return copy;
        }

        internal abstract void ApplyTransform(Transform xform);

        // Gives a memberwise copy its own lists.
        internal virtual void CopyInternals() { }
    }

    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }

    // Every curve kind is held as the points of its polyline (exact for lines and polylines, finely sampled
    // otherwise).
    public abstract class Curve : GeometryBase
    {
        internal Point3d[] Points;

        internal Curve(IEnumerable<Point3d> points)
        {
            Points = points.ToArray();
        }

        public override bool IsValid => Points.Length > 1;
        public Point3d PointAtStart => Points[0];
        public Point3d PointAtEnd => Points[Points.Length - 1];
        internal bool IsClosed => Points.Length > 2 && Points[0].DistanceTo(PointAtEnd) < 1e-9;

        // The point at a share (0..1) of the curve's length.
        internal Point3d PointAtLength(double share)
        {
            var lengths = new double[Points.Length];
            for (int i = 1; i < Points.Length; i++)
                lengths[i] = lengths[i - 1] + Points[i].DistanceTo(Points[i - 1]);
            var target = share * lengths[Points.Length - 1];
            for (int i = 1; i < Points.Length; i++)
                if (lengths[i] >= target && lengths[i] > lengths[i - 1])
                    return Points[i - 1] + (Points[i] - Points[i - 1]) * ((target - lengths[i - 1]) / (lengths[i] - lengths[i - 1]));
            return target <= 0 ? Points[0] : PointAtEnd;
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        public PolylineCurve ToPolyline(int mainSegmentCount, int subSegmentCount, double maxAngleRadians,
            double maxChordLengthRatio, double maxAspectRatio, double tolerance, double minEdgeLength,
            double maxEdgeLength, bool keepStartPoint)
        {
            // All the segment, angle and tolerance arguments are ignored and the stored points
            // come back unchanged, whereas RhinoCommon builds an approximation that follows them.
            return new PolylineCurve(Points);
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);

        internal override void ApplyTransform(Transform xform)
        {
            for (int i = 0; i < Points.Length; i++)
                Points[i] = xform.Apply(Points[i]);
        }

        internal override void CopyInternals() => Points = (Point3d[])Points.Clone();
    }

    public class PolylineCurve : Curve
    {
        internal PolylineCurve(IEnumerable<Point3d> points) : base(points) { }

        public Polyline ToPolyline() => new Polyline(Points);
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) : base(arc.Sample()) { }
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius)
        {
            Plane = plane;
            Radius = radius;
        }

        public Plane Plane { get; }
        public double Radius { get; }
    }

    // A part of a circle, from the start to the end angle (radians, counter-clockwise from the plane's X axis).
    public struct Arc
    {
        private readonly Circle circle;
        private readonly Interval angles;

        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            this.circle = circle;
            angles = angleIntervalRadians;
        }

        internal IEnumerable<Point3d> Sample()
        {
            var c = circle;
            var a = angles;
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(a.Length) / (Math.PI / 64)));
            return Enumerable.Range(0, n + 1).Select(i => a.ParameterAt((double)i / n))
                .Select(t => c.Plane.PointAt(c.Radius * Math.Cos(t), c.Radius * Math.Sin(t)));
        }
    }

    // A solid fill inside a closed boundary curve.
    public class Hatch : GeometryBase
    {
        internal Curve Boundary;

        public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
        {
            // The pattern index, rotation, scale and tolerance are ignored here, whereas
            // RhinoCommon applies them to the hatch it builds.
            return curve != null && curve.IsClosed ? new[] { new Hatch { Boundary = curve.DuplicateCurve() } } : new Hatch[0];
        }

        public override BoundingBox GetBoundingBox(bool accurate) => Boundary.GetBoundingBox(accurate);
        internal override void ApplyTransform(Transform xform) => Boundary.Transform(xform);
        internal override void CopyInternals() => Boundary = Boundary.DuplicateCurve();
    }

    public class TextEntity : GeometryBase
    {
        private Plane plane = Plane.WorldXY;

        public string PlainText { get; set; } = "";
        /// <summary>
        /// Rich text is stored and returned as the plain text, whereas RhinoCommon's RichText holds
        /// RTF markup.
        /// </summary>
        public string RichText { get => PlainText; set => PlainText = value; }
        public Plane Plane { get => plane; set => plane = value; }
        public double TextHeight { get; set; } = 1;
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
        public TextVerticalAlignment TextVerticalAlignment { get; set; }
        public bool DrawForward { get; set; } = true;
        public System.Drawing.Color MaskColor { get; set; }

        // Bottom left, bottom right, top right, top left of the text in world coordinates.
        internal Point3d[] Corners()
        {
            // Text is always measured in Arial, whereas RhinoCommon sizes the bounding box from
            // the entity's own font.
            var size = Display.TextMeasure.Measure(PlainText, "Arial", 100);
            double w = size.Width * TextHeight / 100, h = size.Height * TextHeight / 100;
            double left = TextHorizontalAlignment == TextHorizontalAlignment.Left ? 0
                : TextHorizontalAlignment == TextHorizontalAlignment.Center ? -w / 2 : -w;
            double top = TextVerticalAlignment == TextVerticalAlignment.Top ? 0 : h / 2;
            return new[]
            {
                plane.PointAt(left, top - h), plane.PointAt(left + w, top - h), plane.PointAt(left + w, top), plane.PointAt(left, top)
            };
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());

        internal override void ApplyTransform(Transform xform)
        {
            var o = xform.Apply(plane.Origin);
            // The Plane constructor unitizes the transformed axes and TextHeight is untouched, so
            // a scale leaves the text size unchanged, unlike Rhino, where scaling text scales it.
            plane = new Plane(o, xform.Apply(plane.Origin + plane.XAxis) - o, xform.Apply(plane.Origin + plane.YAxis) - o);
        }
    }

    public class TextDot : GeometryBase
    {
        public TextDot(string text, Point3d location)
        {
            Text = text;
            Point = location;
        }

        public string Text { get; set; }
        public Point3d Point { get; set; }
        public string SecondaryText { get; set; }
        public int FontHeight { get; set; } = 14;

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
        internal override void ApplyTransform(Transform xform) => Point = xform.Apply(Point);
    }
}

// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): Rhino.Geometry value types
// (points, vectors, planes, intervals, boxes, lines, rays, transforms) with real math.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Point2d
    {
        public double X, Y;

        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Point2d operator +(Point2d a, Point2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
        public static Point2d operator +(Point2d a, Vector2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
        public static Point2d operator -(Point2d a, Vector2d b) => new Point2d(a.X - b.X, a.Y - b.Y);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Vector2d
    {
        public double X, Y;

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);
        internal bool IsValid => BoundingBox.Valid(X) && BoundingBox.Valid(Y) && BoundingBox.Valid(Z);

        internal double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override bool Equals(object obj) => obj is Point3d p && p.X == X && p.Y == Y && p.Z == Z;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        internal bool Unitize()
        {
            var length = Length;
            if (length < 1e-300)
                return false;
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        internal static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal Vector3d Unit()
        {
            var v = this;
            v.Unitize();
            return v;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    // An orthonormal frame; a zero normal falls back to the world Z axis.
    public struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; private set; }
        public Vector3d YAxis { get; private set; }
        public Vector3d ZAxis { get; private set; }

        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal.Length < 1e-12 ? Vector3d.ZAxis : normal.Unit();
            var x = Vector3d.CrossProduct(Vector3d.YAxis, z);
            if (x.Length < 1e-9)
                x = Vector3d.CrossProduct(z, Vector3d.ZAxis);
            Origin = origin;
            XAxis = x.Unit();
            YAxis = Vector3d.CrossProduct(z, XAxis);
            ZAxis = z;
        }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection.Unit();
            ZAxis = Vector3d.CrossProduct(xDirection, yDirection).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.ZAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
    }

    public struct Interval
    {
        public double T0, T1;

        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        internal double Length => T1 - T0;
        public double Mid => (T0 + T1) / 2;
        internal double ParameterAt(double normalized) => T0 + (T1 - T0) * normalized;
    }

    public struct BoundingBox
    {
        internal const double UnsetValue = -1.23432101234321e+308;

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        internal BoundingBox(IEnumerable<Point3d> points) : this(new Point3d(1, 0, 0), new Point3d(-1, 0, 0))
        {
            foreach (var p in points)
                Union(p);
        }

        // Empty: min above max; Unset: Rhino's unset value. Neither is valid; a union with either keeps the other.
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(new Point3d(UnsetValue, UnsetValue, UnsetValue), new Point3d(UnsetValue, UnsetValue, UnsetValue));

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

        internal static bool Valid(double v) => v != UnsetValue && !double.IsNaN(v) && !double.IsInfinity(v);

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Union(other.Min);
            Union(other.Max);
        }

        public static BoundingBox Union(BoundingBox a, BoundingBox b)
        {
            a.Union(b);
            return a;
        }

        internal void Union(Point3d p)
        {
            if (!p.IsValid)
                return;
            if (!IsValid)
            {
                Min = Max = p;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        internal Point3d[] Corners()
        {
            var c = new Point3d[8];
            for (int i = 0; i < 8; i++)
                c[i] = new Point3d((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z);
            return c;
        }
    }

    public struct Line
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d PointAt(double t) => From + (To - From) * t;
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    public struct Ray3d
    {
        public Point3d Position { get; }
        public Vector3d Direction { get; }

        public Ray3d(Point3d position, Vector3d direction)
        {
            Position = position;
            Direction = direction;
        }
    }

    public struct Rectangle3d
    {
        private readonly Plane plane;
        private readonly double width, height;

        public Rectangle3d(Plane plane, double width, double height)
        {
            this.plane = plane;
            this.width = width;
            this.height = height;
        }

        public Polyline ToPolyline() => new Polyline(new[]
        {
            plane.PointAt(0, 0), plane.PointAt(width, 0), plane.PointAt(width, height), plane.PointAt(0, height), plane.PointAt(0, 0)
        });
    }

    // A 4x4 matrix acting on column vectors (homogeneous coordinates); the default value is the zero matrix.
    public struct Transform
    {
        private readonly double[] m;

        private Transform(double[] m)
        {
            this.m = m;
        }

        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];

        public static Transform Translation(Vector3d motion) =>
            new Transform(new double[] { 1, 0, 0, motion.X, 0, 1, 0, motion.Y, 0, 0, 1, motion.Z, 0, 0, 0, 1 });

        public static Transform Scale(Point3d anchor, double scaleFactor)
        {
            var t = 1 - scaleFactor;
            return new Transform(new double[]
            {
                scaleFactor, 0, 0, anchor.X * t, 0, scaleFactor, 0, anchor.Y * t, 0, 0, scaleFactor, anchor.Z * t, 0, 0, 0, 1
            });
        }

        // Projects every point along the plane's normal onto the plane.
        public static Transform PlanarProjection(Plane plane)
        {
            var n = plane.ZAxis;
            var d = (plane.Origin - Point3d.Origin) * n;
            var a = new[] { n.X, n.Y, n.Z };
            var r = new double[16];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    r[i * 4 + j] = (i == j ? 1 : 0) - a[i] * a[j];
                r[i * 4 + 3] = d * a[i];
            }
            r[15] = 1;
            return new Transform(r);
        }

        // Maps coordinates relative to plane0 to the coordinates of the same point relative to plane1.
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => ToFrame(plane1) * FromFrame(plane0);

        private static Transform FromFrame(Plane p) => new Transform(new double[]
        {
            p.XAxis.X, p.YAxis.X, p.ZAxis.X, p.Origin.X, p.XAxis.Y, p.YAxis.Y, p.ZAxis.Y, p.Origin.Y,
            p.XAxis.Z, p.YAxis.Z, p.ZAxis.Z, p.Origin.Z, 0, 0, 0, 1
        });

        private static Transform ToFrame(Plane p)
        {
            var o = p.Origin - Point3d.Origin;
            return new Transform(new double[]
            {
                p.XAxis.X, p.XAxis.Y, p.XAxis.Z, -(p.XAxis * o), p.YAxis.X, p.YAxis.Y, p.YAxis.Z, -(p.YAxis * o),
                p.ZAxis.X, p.ZAxis.Y, p.ZAxis.Z, -(p.ZAxis * o), 0, 0, 0, 1
            });
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Transform(r);
        }

        // A vector is moved by the linear part only.
        public static Vector3d operator *(Transform m, Vector3d v) =>
            new Vector3d(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z, m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z, m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);

        internal Point3d Apply(Point3d p)
        {
            var w = this[3, 0] * p.X + this[3, 1] * p.Y + this[3, 2] * p.Z + this[3, 3];
            if (Math.Abs(w) < 1e-300)
                w = 1;
            return new Point3d(
                (this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3]) / w,
                (this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3]) / w,
                (this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]) / w);
        }
    }
}

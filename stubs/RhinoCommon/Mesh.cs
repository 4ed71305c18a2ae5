// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): meshes (vertices, faces, vertex
// colours, append, weld, naked edges, meshing of surfaces and breps), surfaces, breps and the mesh-ray
// intersection.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public struct MeshFace
    {
        public int A, B, C, D;

        public MeshFace(int a, int b, int c, int d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public bool IsQuad => C != D;
        internal int[] Corners => IsQuad ? new[] { A, B, C, D } : new[] { A, B, C };
    }

    public class MeshVertexList
    {
        internal List<Point3d> Items = new List<Point3d>();

        public int Count => Items.Count;
        public Point3d this[int index] { get => Items[index]; set => Items[index] = value; }

        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        public int Add(Point3d vertex)
        {
            Items.Add(vertex);
            return Items.Count - 1;
        }
    }

    public class MeshFaceList
    {
        internal List<MeshFace> Items = new List<MeshFace>();

        public int Count => Items.Count;
        public MeshFace this[int index] => Items[index];

        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            Items.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            return Items.Count - 1;
        }
    }

    public class MeshVertexColorList : IEnumerable<Color>
    {
        internal List<Color> Items = new List<Color>();

        public int Count => Items.Count;
        public Color this[int index] { get => Items[index]; set => Items[index] = value; }

        public int Add(Color color)
        {
            Items.Add(color);
            return Items.Count - 1;
        }

        public IEnumerator<Color> GetEnumerator() => Items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshingParameters
    {
        public double MaximumEdgeLength { get; set; }
        public double MinimumEdgeLength { get; set; }

        public static MeshingParameters FastRenderMesh => new MeshingParameters();
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; private set; } = new MeshVertexList();
        public MeshFaceList Faces { get; private set; } = new MeshFaceList();
        public MeshVertexColorList VertexColors { get; private set; } = new MeshVertexColorList();

        public override bool IsValid => Faces.Count > 0 && Faces.Items.All(f => f.Corners.All(i => i >= 0 && i < Vertices.Count));

        public Mesh DuplicateMesh() => (Mesh)Duplicate();

        internal override void CopyInternals()
        {
            Vertices = new MeshVertexList { Items = Vertices.Items.ToList() };
            Faces = new MeshFaceList { Items = Faces.Items.ToList() };
            VertexColors = new MeshVertexColorList { Items = VertexColors.Items.ToList() };
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Items);

        internal override void ApplyTransform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
                Vertices[i] = xform.Apply(Vertices[i]);
        }

        public void Append(Mesh other)
        {
            if (other == null)
                return;
            // colours survive only when both parts carry them (an empty mesh takes the other's)
            bool colors = (Vertices.Count == 0 || VertexColors.Count == Vertices.Count) && other.VertexColors.Count == other.Vertices.Count;
            int offset = Vertices.Count;
            Vertices.Items.AddRange(other.Vertices.Items);
            foreach (var f in other.Faces.Items)
                Faces.AddFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset);
            if (colors)
                VertexColors.Items.AddRange(other.VertexColors.Items);
            else
                VertexColors.Items.Clear();
        }

        public void Append(IEnumerable<Mesh> meshes)
        {
            foreach (var m in meshes)
                Append(m);
        }

        // Corners at one location share a vertex when the normals of their faces differ less than the tolerance.
        public bool Weld(double angleToleranceRadians)
        {
            var normals = Faces.Items.Select(FaceNormal).ToArray();
            var corners = new List<(int face, int k, int vertex)>();
            for (int f = 0; f < Faces.Count; f++)
                for (int k = 0; k < 4; k++)
                    corners.Add((f, k, VertexOf(Faces[f], k)));
            var newVertices = new MeshVertexList();
            var newColors = new MeshVertexColorList();
            bool colors = VertexColors.Count == Vertices.Count;
            var faces = Faces.Items.Select(f => new[] { f.A, f.B, f.C, f.D }).ToArray();
            foreach (var group in corners.GroupBy(c => Vertices[c.vertex]))
            {
                var clusters = new List<(Vector3d normal, int index)>();
                foreach (var c in group)
                {
                    var n = normals[c.face];
                    var hit = clusters.FindIndex(cl => Angle(cl.normal, n) < angleToleranceRadians);
                    if (hit < 0)
                    {
                        clusters.Add((n, newVertices.Add(group.Key)));
                        if (colors)
                            newColors.Add(VertexColors[c.vertex]);
                        hit = clusters.Count - 1;
                    }
                    faces[c.face][c.k] = clusters[hit].index;
                }
            }
            Vertices = newVertices;
            VertexColors = newColors;
            Faces = new MeshFaceList { Items = faces.Select(f => new MeshFace(f[0], f[1], f[2], f[3])).ToList() };
            return true;
        }

        // Edges used by one face only (compared by vertex location), chained into polylines; null when closed.
        public Polyline[] GetNakedEdges()
        {
            var ids = new Dictionary<Point3d, int>();
            int Topo(int v) => ids.TryGetValue(Vertices[v], out var i) ? i : ids[Vertices[v]] = ids.Count;
            var count = new Dictionary<(int, int), int>();
            var directed = new List<(int from, int to)>();
            foreach (var f in Faces.Items)
            {
                var c = f.Corners.Select(Topo).ToArray();
                for (int i = 0; i < c.Length; i++)
                {
                    int a = c[i], b = c[(i + 1) % c.Length];
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    count[key] = count.TryGetValue(key, out var n) ? n + 1 : 1;
                    directed.Add((a, b));
                }
            }
            var points = ids.OrderBy(kv => kv.Value).Select(kv => kv.Key).ToArray();
            var open = directed.Where(e => e.from != e.to && count[(Math.Min(e.from, e.to), Math.Max(e.from, e.to))] == 1).ToList();
            var result = new List<Polyline>();
            while (open.Count > 0)
            {
                var chain = new List<int> { open[0].from, open[0].to };
                open.RemoveAt(0);
                for (int i; (i = open.FindIndex(e => e.from == chain[chain.Count - 1])) >= 0;)
                {
                    chain.Add(open[i].to);
                    open.RemoveAt(i);
                    if (chain[chain.Count - 1] == chain[0])
                        break;
                }
                result.Add(new Polyline(chain.Select(i => points[i])));
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        /// <summary>
        /// Only MaximumEdgeLength is read from the parameters (through CreateFromSurface), whereas
        /// RhinoCommon honours the other meshing settings too.
        /// </summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) =>
            brep.Surfaces.Select(s => CreateFromSurface(s, meshingParameters)).ToArray();

        // A grid over the surface's domain; edges stay under MaximumEdgeLength (at most 64 per direction),
        // straight directions get a single span.
        public static Mesh CreateFromSurface(Surface surface, MeshingParameters parameters)
        {
            int Count(int dir)
            {
                var pts = Enumerable.Range(0, 17).Select(i => dir == 0 ? surface.At(i / 16.0, 0.5) : surface.At(0.5, i / 16.0)).ToArray();
                double length = 0;
                for (int i = 1; i < pts.Length; i++)
                    length += pts[i].DistanceTo(pts[i - 1]);
                int n = length - pts[0].DistanceTo(pts[16]) > 1e-9 * (1 + length) ? 16 : 1;
                if (parameters?.MaximumEdgeLength > 0)
                    n = Math.Max(n, (int)Math.Ceiling(length / parameters.MaximumEdgeLength));
                return Math.Min(64, n);
            }
            int nu = Count(0), nv = Count(1);
            var mesh = new Mesh();
            for (int j = 0; j <= nv; j++)
                for (int i = 0; i <= nu; i++)
                    mesh.Vertices.Add(surface.At((double)i / nu, (double)j / nv));
            for (int j = 0; j < nv; j++)
                for (int i = 0; i < nu; i++)
                {
                    int a = j * (nu + 1) + i;
                    mesh.Faces.AddFace(a, a + 1, a + nu + 2, a + nu + 1);
                }
            return mesh;
        }

        internal Vector3d FaceNormal(MeshFace f) => (f.IsQuad
            ? Vector3d.CrossProduct(Vertices[f.C] - Vertices[f.A], Vertices[f.D] - Vertices[f.B])
            : Vector3d.CrossProduct(Vertices[f.B] - Vertices[f.A], Vertices[f.C] - Vertices[f.A])).Unit();

        private static int VertexOf(MeshFace f, int k) => k == 0 ? f.A : k == 1 ? f.B : k == 2 ? f.C : f.D;

        private static double Angle(Vector3d a, Vector3d b) => Math.Acos(Math.Max(-1, Math.Min(1, a * b)));
    }

    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);

        internal abstract Point3d PointAt(double u, double v);

        // Evaluates at normalized parameters (0..1 over the domain).
        internal Point3d At(double s, double t) => PointAt(Domain(0).ParameterAt(s), Domain(1).ParameterAt(t));

        /// <summary>
        /// The accurate flag is ignored: the box always comes from the vertices of a sampled grid
        /// mesh, whereas RhinoCommon returns a quicker and possibly looser box when it is false.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) =>
            new BoundingBox(Mesh.CreateFromSurface(this, null).Vertices.Items);
    }

    // The ruled surface between two curves: U runs along the curves (by length), V from the first to the second.
    public class NurbsSurface : Surface
    {
        private Curve a, b;

        public static NurbsSurface CreateRuledSurface(Curve curveA, Curve curveB) =>
            new NurbsSurface { a = curveA.DuplicateCurve(), b = curveB.DuplicateCurve() };

        public override Interval Domain(int direction) => new Interval(0, 1);

        internal override Point3d PointAt(double u, double v)
        {
            var pa = a.PointAtLength(u);
            return pa + (b.PointAtLength(u) - pa) * v;
        }

        internal override void ApplyTransform(Transform xform)
        {
            a.Transform(xform);
            b.Transform(xform);
        }

        internal override void CopyInternals()
        {
            a = a.DuplicateCurve();
            b = b.DuplicateCurve();
        }
    }

    public class PlaneSurface : Surface
    {
        private Plane plane;
        private Interval x, y;

        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            this.plane = plane;
            x = xExtents;
            y = yExtents;
        }

        public override Interval Domain(int direction) => direction == 0 ? x : y;
        internal override Point3d PointAt(double u, double v) => plane.PointAt(u, v);

        internal override void ApplyTransform(Transform xform)
        {
            var p0 = xform.Apply(plane.PointAt(x.T0, y.T0));
            var px = xform.Apply(plane.PointAt(x.T1, y.T0));
            var py = xform.Apply(plane.PointAt(x.T0, y.T1));
            plane = new Plane(p0, px - p0, py - p0);
            x = new Interval(0, (px - p0).Length);
            y = new Interval(0, (py - p0).Length);
        }
    }

    // A set of untrimmed faces, one surface each.
    public class Brep : GeometryBase
    {
        private List<Surface> surfaces = new List<Surface>();

        public IReadOnlyList<Surface> Surfaces => surfaces;
        public override bool IsValid => surfaces.Count > 0;

        public static Brep CreateFromSurface(Surface surface) => new Brep { surfaces = { (Surface)surface.Duplicate() } };

        // The face borders not shared with another face.
        public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner)
        {
            // The nakedOuter and nakedInner flags are ignored and every unshared border is
            // returned, whereas RhinoCommon uses them to choose outer or inner edges.
            var edges = surfaces.SelectMany(Borders).ToList();
            bool Same(Point3d[] a, Point3d[] b) =>
                (a[0].DistanceTo(b[0]) < 1e-6 && a[16].DistanceTo(b[16]) < 1e-6 || a[0].DistanceTo(b[16]) < 1e-6 && a[16].DistanceTo(b[0]) < 1e-6)
                && a[8].DistanceTo(b[8]) < 1e-6;
            return edges.Where(e => e[0].DistanceTo(e[8]) + e[8].DistanceTo(e[16]) > 1e-9 && edges.Count(o => Same(o, e)) == 1)
                .Select(e => (Curve)new PolylineCurve(e)).ToArray();
        }

        private static IEnumerable<Point3d[]> Borders(Surface s)
        {
            Point3d[] Iso(Func<double, Point3d> f) => Enumerable.Range(0, 17).Select(i => f(i / 16.0)).ToArray();
            yield return Iso(t => s.At(t, 0));
            yield return Iso(t => s.At(1, t));
            yield return Iso(t => s.At(1 - t, 1));
            yield return Iso(t => s.At(0, 1 - t));
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (var s in surfaces)
                box.Union(s.GetBoundingBox(accurate));
            return box;
        }

        internal override void ApplyTransform(Transform xform) => surfaces.ForEach(s => s.Transform(xform));
        internal override void CopyInternals() => surfaces = surfaces.Select(s => (Surface)s.Duplicate()).ToList();
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        // Parameter along the ray (in units of its direction) of the nearest hit on a face, or -1 without a hit.
        public static double MeshRay(Mesh mesh, Ray3d ray)
        {
            double best = -1;
            var v = mesh.Vertices;
            foreach (var f in mesh.Faces.Items)
            {
                var hits = new[] { Triangle(v[f.A], v[f.B], v[f.C], ray), f.IsQuad ? Triangle(v[f.A], v[f.C], v[f.D], ray) : -1 };
                foreach (var t in hits)
                    if (t >= 0 && (best < 0 || t < best))
                        best = t;
            }
            return best;
        }

        // Moeller-Trumbore ray/triangle test.
        private static double Triangle(Point3d a, Point3d b, Point3d c, Ray3d ray)
        {
            Vector3d e1 = b - a, e2 = c - a;
            var p = Vector3d.CrossProduct(ray.Direction, e2);
            var det = e1 * p;
            if (Math.Abs(det) < 1e-15)
                return -1;
            var s = ray.Position - a;
            var u = s * p / det;
            if (u < 0 || u > 1)
                return -1;
            var q = Vector3d.CrossProduct(s, e1);
            var w = ray.Direction * q / det;
            if (w < 0 || u + w > 1)
                return -1;
            var t = e2 * q / det;
            return t >= 0 ? t : -1;
        }
    }
}

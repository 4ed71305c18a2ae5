// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): Rhino.Geometry value types
// with real math.
namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    }
}

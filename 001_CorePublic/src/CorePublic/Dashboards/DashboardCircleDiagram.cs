using Rhino.Geometry;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// A ring split into one segment per value, each segment's sweep sized by its share of the total.
/// </summary>
public class DashboardCircleDiagram
{
    private readonly double radius;
    private readonly double thickness;
    private readonly Plane plane;
    private readonly List<double> values;

    /// <summary>
    /// thickness is measured inward from radius, while labels sit at radius + thickness; values is
    /// kept by reference, so later changes to the list show in each call.
    /// </summary>
    public DashboardCircleDiagram(double radius, double thickness, Plane plane, List<double> values)
    {
        this.radius = radius;
        this.thickness = thickness;
        this.plane = plane;
        this.values = values;
    }

    // start and end angle (radians) of each segment
    private IEnumerable<Interval> Sweeps()
    {
        double total = values.Sum();
        double start = 0;
        foreach (var value in values)
        {
            // Example: values 1, 1, 2 give sweeps π/2, π/2 and π. A total of zero or less makes
            // every sweep 0, so every segment is null.
            double sweep = total > 0 ? 2 * Math.PI * value / total : 0;
            yield return new Interval(start, start + sweep);
            start += sweep;
        }
    }

    // a segment of no sweep (a zero value) has no arc to rule a surface between, so it is null
    public List<Brep> GetDiagram()
    {
        return Sweeps().Select(sweep => sweep.T1 <= sweep.T0 ? null : Brep.CreateFromSurface(NurbsSurface.CreateRuledSurface(
            new ArcCurve(new Arc(new Circle(plane, radius - thickness), sweep)),
            new ArcCurve(new Arc(new Circle(plane, radius), sweep))))).ToList();
    }

    // a label point per segment, outside the ring halfway along its sweep, as a screen offset
    // from the centre (screen Y grows downwards, the diagram's Y upwards)
    public List<Point3d> GetTextPoints()
    {
        return Sweeps().Select(sweep => new Point3d(Math.Cos(sweep.Mid) * (radius + thickness), -Math.Sin(sweep.Mid) * (radius + thickness), 0)).ToList();
    }
}

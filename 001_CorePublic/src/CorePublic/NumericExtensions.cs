using Rhino;

namespace RENLAVIA.CorePublic;

/// <summary>
/// Lengths given in metres, converted to and from the units of the active Rhino model.
/// </summary>
public static class NumericExtensions
{
    public static double FromMeter(this double meters)
    {
        return meters * RhinoMath.UnitScale(UnitSystem.Meters, ModelUnits);
    }

    public static double ToMeter(this double modelLength)
    {
        return modelLength * RhinoMath.UnitScale(ModelUnits, UnitSystem.Meters);
    }

    /// <summary>
    /// With no active document, lengths are taken as metres, so both conversions return their input
    /// unchanged.
    /// </summary>
    private static UnitSystem ModelUnits => RhinoDoc.ActiveDoc?.ModelUnitSystem ?? UnitSystem.Meters;
}

// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the host's global
// instances.
namespace Grasshopper
{
    public static class Instances
    {
        public static GUI.Canvas.GH_Canvas ActiveCanvas { get; set; }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Exposure
    {
        hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536
    }
}

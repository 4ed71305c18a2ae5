// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the canvas on which the
// host shows its document, and the mouse events it hands to objects.
namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_ObjectResponse
    {
        Ignore, Capture, Release, Handled
    }

    public class GH_Canvas : System.Windows.Forms.Control
    {
    }
}

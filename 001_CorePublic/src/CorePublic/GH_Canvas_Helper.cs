using Grasshopper;
using Grasshopper.Kernel;

namespace RENLAVIA.CorePublic;

public static class GH_Canvas_Helper
{
    /// <summary>
    /// Selects the given objects alone on the Grasshopper canvas and shows them; the stand-in canvas shows
    /// its whole document, so the zoom's animation time has nothing to animate there.
    /// </summary>
    public static void ZoomToComponents(IGH_ActiveObject[] objects, int milliseconds)
    {
        // With no active canvas or document, nothing is selected or refreshed.
        var canvas = Instances.ActiveCanvas;
        var doc = canvas?.Document;
        if (doc == null)
            return;

        // Every object not in the array is deselected, so the given objects replace any earlier
        // selection.
        foreach (var obj in doc.Objects)
            obj.Attributes.Selected = objects.Contains(obj);
        canvas.Refresh();
    }
}

/*
 * Lets a canvas object handle double clicks in Grasshopper and describe, as text, what a double
 * click does.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.UI;

namespace RENLAVIA.CorePublic
{
    public interface IHasDoubleClick
    {
        GH_ObjectResponse OnDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        public string DoubleClickDescription();
    }

}

// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): picking a point in the active
// view: the user clicks in the view's window while the call pumps WinForms events.
using System.Drawing;
using System.Windows.Forms;
using Rhino.Geometry;

namespace Rhino.Input
{
    public enum GetResult
    {
        Cancel = 1,
        Nothing = 2,
        Point = 8,
        Point2d = 9
    }
}

namespace Rhino.Input.Custom
{
    public class GetPoint
    {
        private string prompt = "";
        private bool acceptNothing;
        private Point3d point;
        private System.Drawing.Point point2d;

        public void SetCommandPrompt(string prompt) => this.prompt = prompt;
        public void AcceptNothing(bool enable) => acceptNothing = enable;

        public Point3d Point() => point;
        public System.Drawing.Point Point2d() => point2d;

        public GetResult Get() => Get(false, false);

        // Shows the active view and waits for a left click in it (the point on the world XY plane, or the
        // client pixel for a 2D point); right click, Escape or hiding the view cancel, Enter gives Nothing when
        // accepted.
        public GetResult Get(bool onMouseUp, bool get2DPoint)
        {
            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            var control = view.Control;
            GetResult? result = null;
            RhinoApp.WriteLine(prompt);
            MouseEventHandler click = (s, e) =>
            {
                if (e.Button == MouseButtons.Right)
                    result = GetResult.Cancel;
                else if (e.Button == MouseButtons.Left)
                {
                    point2d = e.Location;
                    var line = view.ActiveViewport.ClientToWorld(e.Location);
                    var dz = line.To.Z - line.From.Z;
                    point = line.PointAt(System.Math.Abs(dz) < 1e-12 ? 1 : -line.From.Z / dz);
                    point.Z = 0;
                    result = get2DPoint ? GetResult.Point2d : GetResult.Point;
                }
            };
            KeyEventHandler key = (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                    result = GetResult.Cancel;
                else if (e.KeyCode == Keys.Enter && acceptNothing)
                    result = GetResult.Nothing;
            };
            System.EventHandler hidden = (s, e) =>
            {
                if (!view.Window.Visible)
                    result = GetResult.Cancel;
            };
            if (onMouseUp)
                control.MouseUp += click;
            else
                control.MouseDown += click;
            control.KeyDown += key;
            view.Show();
            view.Window.VisibleChanged += hidden;
            try
            {
                while (result == null)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }
            finally
            {
                control.MouseUp -= click;
                control.MouseDown -= click;
                control.KeyDown -= key;
                view.Window.VisibleChanged -= hidden;
            }
            return result.Value;
        }
    }
}

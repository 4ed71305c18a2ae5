// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): the command line of the host,
// which here is the process's console, its UI thread (the view's window) and its appearance settings.
namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => System.Console.WriteLine(message);
        public static void WriteLine(string format, params object[] args) => System.Console.WriteLine(format, args);

        // Runs the method on the thread of the view's window when that window exists, else right here.
        public static void InvokeOnUiThread(System.Delegate method, params object[] args)
        {
            var control = RhinoDoc.ActiveDoc.Views.ActiveView.Control;
            if (control.IsHandleCreated && control.InvokeRequired)
                control.Invoke(method, args);
            else
                method.DynamicInvoke(args);
        }
    }
}

namespace Rhino.ApplicationSettings
{
    public static class AppearanceSettings
    {
        public static System.Drawing.Color ViewportBackgroundColor { get; set; } = System.Drawing.Color.FromArgb(190, 190, 190);
    }
}

// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): the command line of the host,
// which here is the process's console.
namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => System.Console.WriteLine(message);
        public static void WriteLine(string format, params object[] args) => System.Console.WriteLine(format, args);
    }
}

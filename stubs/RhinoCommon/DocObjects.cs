// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): object attributes of the
// stand-in document.
namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        public string Name { get; set; }
    }
}

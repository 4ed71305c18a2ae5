/*
 * Fetches a named bitmap from the class's resource manager for its resource culture; EditorIcon
 * loads one fixed entry.
 */
using System.Drawing;
using RENLAVIA.CorePublic.Setup;

namespace RENLAVIA.CorePublic.Resources
{
    public partial class Icons
    {
        public static Bitmap ResourceIcon(string name) => (Bitmap)ResourceManager.GetObject(name, resourceCulture);
        public static Bitmap EditorIcon => ResourceIcon("Editor_Generic");
    }
}

using System.Drawing;
using RENLAVIA.CorePublic.Setup;

namespace RENLAVIA.CorePublic.Resources
{
    public partial class Icons
    {
        public static Bitmap ZalbedexIconTwo => ResourceIcon("Zalbedex_Icon_02");
        public static Bitmap EditorIcon => ResourceIcon("Editor_Generic");
    }
}

// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): Rhino.UI dialogs, which here
// wrap the Windows Forms dialogs of Mono.
namespace Rhino.UI
{
    public static class Dialogs
    {
        public static bool ShowColorDialog(ref System.Drawing.Color color)
        {
            using (var dialog = new System.Windows.Forms.ColorDialog { Color = color })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;
                color = dialog.Color;
                return true;
            }
        }
    }
}

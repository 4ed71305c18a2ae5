using System.Diagnostics;
using System.Windows.Forms;
using RENLAVIA.CorePublic;

namespace RENLAVIA.Dashboards.Components
{
    /// <summary>
    /// Base of the dashboard components: a LINK component in the RENLAVIA category.
    /// </summary>
    public abstract class GH_DashboardComponent : Grasshopper_TemplatePublic
    {
        // the shared folder of the dashboard example definitions
        public const string ExamplesFolder = @"\\fileserver.example\Shared\Examples\Dashboards";

        /// <summary>
        /// Defaults to the Dashboards colour scheme and forwards everything else to the base.
        /// </summary>
        protected GH_DashboardComponent(string name, string nickname, string description, string subcategory, ColorScheme colorScheme = ColorScheme.Dashboards, string copyright = "")
            : base(name, nickname, description, subcategory, colorScheme, copyright)
        {
        }

        public static void AddExampleToMenu(ToolStripDropDown menu)
        {
            // The folder is opened through the shell. The item is disabled if the folder is
            // unreachable when the menu is built.
            var item = new ToolStripMenuItem("Open Dashboards examples", null, (s, e) => Process.Start(new ProcessStartInfo(ExamplesFolder) { UseShellExecute = true }))
            {
                Enabled = System.IO.Directory.Exists(ExamplesFolder)
            };
            menu.Items.Add(item);
        }
    }
}

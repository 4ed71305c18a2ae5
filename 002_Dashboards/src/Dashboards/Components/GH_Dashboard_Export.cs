/*
 * Exports a list of dashboard items through a dialog whenever the boolean input is true, and has
 * no outputs. Errors from the export are kept in a field so they are shown again as warnings on
 * every later solve. They stay until the next export attempt clears them.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_Export : GH_DashboardComponent
    {
        public GH_Dashboard_Export()
          : base("Dashboard Export", "Dashboard Export", "Exports dashboards into different formats, connect value list to export picker to see options.",
              ConfigCorePublic.Subcategories.Dashboard, ColorScheme.Dashboards)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quinary;


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DashboardItemParam()
                , "Dashboard item"
                , "DB item"
                , "Dashboard item with subitems to export to format chosen.\nGoes through dashboard and all items and subitems within it and exports it to chosen format."
                , GH_ParamAccess.list);
            pManager.AddBooleanParameter("Export...", "Export...", "Run the export with the settings provided.", GH_ParamAccess.item);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }
        /// <summary>
        /// This persists across solutions so warnings from a failed export stay visible. Runtime
        /// messages added in one solve do not carry over to the next.
        /// </summary>
        List<string> messages = new List<string>();


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<DashboardItem> dashboards = new List<DashboardItem>();
            DA.GetDataList(0, dashboards);

            bool export = false;
            DA.GetData(1, ref export);

            // The dialog opens on every solve while the toggle is true. A value held at true by a
            // plain toggle reopens it whenever upstream data changes.
            if (export)
            {
                // The list is cleared before each attempt, so a successful export removes warnings
                // from earlier failures.
                messages.Clear();
                try
                {
                    DashboardExport.ExportDashboardItemDialog(dashboards);
                }
                catch (Exception e)
                {
                    // Only the exception message is kept, and the failure becomes a warning
                    // instead of stopping the solve.
                    messages.Add(e.Message);
                }
            }

            // The stored messages are re-added on every solve, including solves where no export
            // ran.
            foreach (string message in messages)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message);
            }
        }

        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("40a08139-9013-4073-bc1a-53f312804e1a");

        protected override System.Drawing.Bitmap Icon => Resources.Icons.DashboardPartitioned;
    }
}

/*
 * Builds a DashboardTarget from an optional name, an optional description and a required number,
 * and outputs it. The component message shows the formatted target when the component ran once, or
 * a generic note when it ran for several items.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;
using System;
using System.Drawing;
using RENLAVIA.CorePublic;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_ConstructTarget : GH_DashboardComponent
    {
        public GH_Dashboard_ConstructTarget()
          : base("Dashboard Target", "Dashboard Target", "Construct a target value for a Dashboard Item", ConfigCorePublic.Subcategories.Dashboard, ColorScheme.Dashboards)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Name", GH_ParamAccess.item);
            // Name and Description are optional. Their local defaults of string.Empty stay in
            // place when nothing is connected.
            pManager[0].Optional = true;
            pManager.AddTextParameter("Description", "Description", "Description", GH_ParamAccess.item);
            pManager[1].Optional = true;
            // Target is not marked optional, so Grasshopper does not solve the component until a
            // number is supplied.
            pManager.AddNumberParameter("Target", "Target", "Target", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Target", "Target", "Target", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            DA.GetData(0, ref name);

            string description = string.Empty;
            DA.GetData(1, ref description);

            // The target keeps 0 if GetData fails to read the input.
            double target = 0;
            DA.GetData(2, ref target);

            //Construct
            DashboardTarget dashboardTarget = new DashboardTarget(name, description, target);

            DA.SetData(0, dashboardTarget);
            // RunCount counts the SolveInstance calls in the current solution. A value of 1 means
            // only one target exists to summarize on the canvas.
            if (RunCount <= 1)
            {
                // Name, ValueFormatted and Units are read back from the constructed
                // DashboardTarget, so the message shows its formatting rather than the raw input.
                Message = $"{dashboardTarget.Name}: {dashboardTarget.ValueFormatted} {dashboardTarget.Units}";
            }
            else Message = "Multiple items...";
        }

        protected override Bitmap Icon => Icons.DashboardTarget;

        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("a8cda244-3934-4061-b5e1-ff29bf760b1b");
    }
}

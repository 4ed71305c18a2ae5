/*
 * Writes a number, and optionally a colour, onto an existing DashboardItem received from an
 * upstream parameter. It registers no outputs. SolveInstance changes the Value and Color
 * properties of the fetched item object, and that change is its only effect.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using System;
using System.Drawing;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_SetItemValueOBSOLETE : Grasshopper_TemplatePublic
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public GH_Dashboard_SetItemValueOBSOLETE()
          : base("Dashboard SetValue", "Dashboard SetValue", "Sets the value of a Dashboard Item. It backpropagates in the grasshopper canvas, so you can\nupdate the item value without redrawing the entire dashboard.", "Dashboards")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DashboardItemParam(), "DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
            // Value has no default and is not optional, so Grasshopper does not run SolveInstance
            // while it is unwired.
            pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item);
            // The index returned by AddColourParameter is used directly, which marks only the
            // Color input optional.
            pManager[pManager.AddColourParameter("Color", "Color", "Color (optional)", GH_ParamAccess.item)].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var item = GhDataAccessHelper.Fetch<DashboardItem>(DA, this, 0);
            // Inputs are read here by index (0 item, 1 value), so their registration order must
            // not change.
            item.Value = GhDataAccessHelper.Fetch<double>(DA, this, 1);

            // Black only initialises the ref argument. GetData returns false when no colour
            // arrives, so an unwired Color input leaves the item's existing colour as it was.
            Color c = Color.Black;
            if (DA.GetData(2, ref c))
            {
                item.Color = c;
            }
        }

        protected override Bitmap Icon => RENLAVIA.Dashboards.Resources.Icons.Dashboard_SetItemValue;

        public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("a8cda244-3934-4061-bee1-ff29bf763b1b");
    }
}

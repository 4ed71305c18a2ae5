/*
 * Writes an optional value, color and pin state into an existing dashboard item in place and has
 * no outputs; an optional input that receives no data leaves the matching property unchanged.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using System;
using static RENLAVIA.Dashboards.Resources.Icons;
using DashboardItem = RENLAVIA.CorePublic.Dashboards.DashboardItem;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_SetItemValue : GH_DashboardComponent
    {

        public GH_Dashboard_SetItemValue()
            : base(
                  "Dashboard SetValue"
                  , "Dashboard SetValue"
                  , "Sets the value of a Dashboard Item. It backpropagates in the grasshopper canvas, so you can\nupdate the item value without redrawing the entire dashboard.",
                  ConfigCorePublic.Subcategories.Dashboard
            )
        { }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DashboardItemParam(), "DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
            pManager[pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item)].Optional = true;
            pManager[pManager.AddColourParameter("Color", "Color", "Color (optional)", GH_ParamAccess.item)].Optional = true;
            pManager[pManager.AddBooleanParameter("Pin", "Pin", "Pin (optional)", GH_ParamAccess.item)].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var dbItem = GhDataAccessHelper.Fetch<DashboardItem>(DA,this,0);
            // Without a dashboard item the solve returns and nothing is written.
            if (dbItem == null) return;
            double d = 0d;
            // GetData returns false for an empty optional input, so the default 0 is never written
            // and the item keeps its value until a number arrives.
            if (DA.GetData<double>(1, ref d)) dbItem.Value = d;
            System.Drawing.Color c = System.Drawing.Color.Black;
            if (DA.GetData<System.Drawing.Color>(2, ref c)) dbItem.Color = c;
            bool b = false;
            // true maps to AlwaysOn and false to Off.
            if (DA.GetData<bool>(3, ref b)) dbItem.PinnedPreview = b ? DashboardItem.PinPreviewMode.AlwaysOn : DashboardItem.PinPreviewMode.Off;
        }

        protected override System.Drawing.Bitmap Icon => Dashboard_SetItemValue;
        /// <summary>
        /// The identity Grasshopper stores comes from InternalGuid passed through GetPublicGuid,
        /// not from the literal directly.
        /// </summary>
        public override Guid ComponentGuid => RENLAVIA.CorePublic.Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);
        public Guid InternalGuid => new Guid("a8cda244-3934-4061-bbe1-ff29bf763b1a");
    }
}

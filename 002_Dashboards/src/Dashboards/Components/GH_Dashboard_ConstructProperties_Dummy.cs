/*
 * Provides a hidden, input-less placeholder component. On each solve it sends a
 * default-constructed DashboardProperties to its one output and labels itself "Dummy" on the
 * canvas.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using System;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_ConstructProperties_Dummy : Grasshopper_TemplatePublic
    {
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public GH_Dashboard_ConstructProperties_Dummy()
            : base("Dummy properties", "Dummy properties", "This component only exists to allow compliance with previous UI dependent components.", "Dashboards")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("-", "-", "-", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // With no inputs, the parameterless constructor is used, so downstream components
            // receive whatever defaults DashboardProperties defines.
            var dp = new DashboardProperties();
            DA.SetData(0, dp);
            // Message is the text Grasshopper draws beneath the component; it is set again on
            // every solve.
            Message = "Dummy";
        }

        public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("a0fd108e-7b25-4c10-9c12-62af258aafe9");
    }
}

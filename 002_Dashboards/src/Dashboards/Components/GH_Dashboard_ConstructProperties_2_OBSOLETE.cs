/*
 * Builds a DashboardProperties object from thirteen optional Grasshopper inputs and sends it
 * through one output. RegisterInputParams declares each input with a default value, then marks all
 * of them optional. SolveInstance reads every input back by its registered Name and passes the
 * values in order to the DashboardProperties constructor, with four trailing nulls. It writes the
 * result to output 0. The class is marked [Obsolete] and hidden from the toolbar, so it is reached
 * only through definitions that already contain it, matched by its fixed GUID.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.Dashboards.Resources;
using System;
using System.Drawing;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_ConstructProperties_2_OBSOLETE : Grasshopper_TemplatePublic
    {
        public GH_Dashboard_ConstructProperties_2_OBSOLETE()
            : base("Dashboard Properties", "Dashboard Properties", "Overrides for the Corvex Dashboard setup", "Dashboards")
        {
        }

        /// <summary>
        /// GH_Exposure.hidden keeps the component out of the toolbar panels, but Grasshopper can
        /// still load it from saved files.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("_Name", "_Name", "Name", GH_ParamAccess.item, string.Empty);
            // Integer and number inputs default to -1 instead of being left empty, so an unwired
            // input still carries a value. _TextVerticalOffset defaults to 0, and the boolean and
            // opacity inputs have ordinary defaults.
            pManager.AddIntegerParameter("_Width", "_Width", "Width", GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("_Scale", "_Scale", "Scale", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_FontSize", "_FontSize", "FontSize", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_Padding", "_Padding", "Padding", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_LineHeight", "_LineHeight", "LineHeight", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_HorizontalOffset", "_HorizontalOffset", "HorizontalOffset - will offset each time you jump into nested groups.\n\nSet to negative to offset towards left instead of right.\nThis could be useful for legends etc.", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_Frame", "_Frame", "Frame", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_TextVerticalOffset", "_TextVerticalOffset", "TextVerticalOffset", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("_All Viewports", "_All Views", "show in all viewports?", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("_Show Targets", "_Show Targets", "Show the targets?", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("_Background Opacity", "_Background Opacity", "[0 .. 1] Opacity for the background", GH_ParamAccess.item, 0.4);
            pManager.AddNumberParameter("_ExtraPaddingAfterNested", "_ExtraPaddingAfterNested", "Extra padding after a nested group.\nThis number will be multiplied with the standard padding.\nDefault is 3.5\nSet to 0 for no extra spacing after nested groups", GH_ParamAccess.item, 2.5);
            // Runs after every Add call, so it makes all inputs registered above optional; an
            // input added below this loop would stay required.
            for (var i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Properties", "Properties", "Properties", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each Fetch call passes the same text given as the input's Name at registration, not
            // its nickname ("_All Viewports", not "_All Views"), so renaming an input means
            // changing both places.
            var name = GhDataAccessHelper.Fetch<string>(DA, this, "_Name");
            // Value types are fetched as int?, double? and bool?, which the DashboardProperties
            // constructor accepts directly.
            var width = GhDataAccessHelper.Fetch<int?>(DA, this, "_Width");
            var scale = GhDataAccessHelper.Fetch<double?>(DA, this, "_Scale");
            var fontSize = GhDataAccessHelper.Fetch<int?>(DA, this, "_FontSize");
            var padding = GhDataAccessHelper.Fetch<int?>(DA, this, "_Padding");
            var lineHeight = GhDataAccessHelper.Fetch<int?>(DA, this, "_LineHeight");
            var horizontalOffset = GhDataAccessHelper.Fetch<int?>(DA, this, "_HorizontalOffset");
            var frame = GhDataAccessHelper.Fetch<int?>(DA, this, "_Frame");
            var verticalTextOffset = GhDataAccessHelper.Fetch<int?>(DA, this, "_TextVerticalOffset");
            var allViewports = GhDataAccessHelper.Fetch<bool?>(DA, this, "_All Viewports");
            var showTargets = GhDataAccessHelper.Fetch<bool?>(DA, this, "_Show Targets");
            var backgroundOpacity = GhDataAccessHelper.Fetch<double?>(DA, this, "_Background Opacity");
            var extraPadding = GhDataAccessHelper.Fetch<double?>(DA, this, "_ExtraPaddingAfterNested");

            // Arguments are positional: name, width, scale, then font size through text offset,
            // the two booleans, opacity, extra padding, and four nulls for parameters this
            // component does not supply. Several neighbours share a type (fontSize, padding and
            // lineHeight are all int?), so swapping two lines here still compiles but moves values
            // into the wrong fields.
            var dp = new DashboardProperties(name, width, scale,
                fontSize, padding, lineHeight, horizontalOffset, frame, verticalTextOffset,
                allViewports, showTargets, backgroundOpacity,
                extraPadding, null, null, null, null);

            // Index 0 is the only output, the generic Properties parameter.
            DA.SetData(0, dp);
        }

        protected override Bitmap Icon => Icons.DashboardSettings;

        /// <summary>
        /// Grasshopper matches saved components by this GUID, so the InternalGuid literal must stay
        /// unchanged for existing definitions to keep finding this class.
        /// </summary>
        public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("a0fd108e-7c25-4c20-9c33-62af858aafe9");
    }
}

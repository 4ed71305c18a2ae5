/*
 * Collects optional dashboard display settings from the inputs and packs them into one
 * DashboardProperties object on the single output. Every input has a default, so the component
 * solves with nothing connected. SolveInstance reads each value by its parameter name and turns
 * empty font names into null. It then passes all values in constructor order, and passes null as
 * the last argument.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.Dashboards.Resources;
using System;
using System.Drawing;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_ConstructProperties_legacy : GH_DashboardComponent
    {
        /// <summary>
        /// Initializes a new instance of the GH_Dashboard_ConstructProperties_legacy class.
        /// </summary>
        public GH_Dashboard_ConstructProperties_legacy()
          : base("Dashboard Properties", "Dashboard Properties", "Overrides for the Contoso Dashboard setup", "Dashboards", ColorScheme.Dashboards)
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Most numeric inputs default to -1. SolveInstance passes these through unchanged, so
            // any meaning of -1 is decided by DashboardProperties, not here.
            pManager.AddTextParameter("_Name", "_Name", "Name", GH_ParamAccess.item, string.Empty);
            pManager.AddIntegerParameter("_Width", "_Width", "Width", GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("_Scale", "_Scale", "Scale", GH_ParamAccess.item, -1d);
            pManager.AddIntegerParameter("_FontSize", "_FontSize", "FontSize", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_Padding", "_Padding", "Padding", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_LineHeight", "_LineHeight", "LineHeight", GH_ParamAccess.item, -1);
            // The description says a negative value offsets to the left. The value is passed on as
            // is and is not validated here.
            pManager.AddIntegerParameter("_HorizontalOffset", "_HorizontalOffset", "HorizontalOffset - will offset each time you jump into nested groups.\n\nSet to negative to offset towards left instead of right.\nThis could be useful for legends etc." , GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("_Frame", "_Frame", "Frame", GH_ParamAccess.item, -1);
            // This input defaults to 0, unlike the -1 used by the other integer inputs.
            pManager.AddIntegerParameter("_TextVerticalOffset", "_TextVerticalOffset", "TextVerticalOffset", GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("_All Viewports", "_All Views", "show in all viewports?", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("_Show Targets", "_Show Targets", "Show the targets?", GH_ParamAccess.item, true);
            // The description gives a range of 0 to 1, but nothing here clamps the value.
            pManager.AddNumberParameter("_Background Opacity", "_Background Opacity", "[0 .. 1] Opacity for the background", GH_ParamAccess.item, 0.4);
            pManager.AddNumberParameter("_ExtraPaddingAfterNested", "_ExtraPaddingAfterNested", "Extra padding after a nested group.\nThis number will be multiplied with the standard padding.\nDefault is 3.5\nSet to 0 for no extra spacing after nested groups", GH_ParamAccess.item, 3.5);
            pManager.AddTextParameter("_BarFont", "_BarFont", "Font for the text on the bar", GH_ParamAccess.item, String.Empty);
            pManager.AddTextParameter("_TooltipFont", "_TooltipFont", "Font for the text on the mouseover", GH_ParamAccess.item, String.Empty);
            pManager.AddBooleanParameter("_ShowPins", "_ShowPins", "Adds the functionality to pin objects. On by default", GH_ParamAccess.item, true);

            // This marks every registered input optional, including any added above later. The
            // component then runs on the defaults instead of waiting for connections.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Properties", "Properties", "Properties", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The fetches look up inputs by name, so each string must match its registration
            // exactly, including spaces such as "_All Viewports". Renaming a parameter without
            // updating the fetch breaks the lookup.
            string name = GhDataAccessHelper.Fetch<string>(DA, this, "_Name");
            int? width = GhDataAccessHelper.Fetch<int?>(DA, this, "_Width");
            double? scale = GhDataAccessHelper.Fetch<double?>(DA, this, "_Scale");
            int? fontSize = GhDataAccessHelper.Fetch<int?>(DA, this, "_FontSize");
            int? padding = GhDataAccessHelper.Fetch<int?>(DA, this, "_Padding");
            int? lineHeight = GhDataAccessHelper.Fetch<int?>(DA, this, "_LineHeight");
            int? horizontalOffset = GhDataAccessHelper.Fetch<int?>(DA, this, "_HorizontalOffset");
            int? frame = GhDataAccessHelper.Fetch<int?>(DA, this, "_Frame");
            int? textVerticalOffset = GhDataAccessHelper.Fetch<int?>(DA, this, "_TextVerticalOffset");
            bool? pinAllToAllViewports = GhDataAccessHelper.Fetch<bool?>(DA, this, "_All Viewports");
            bool? showTarget = GhDataAccessHelper.Fetch<bool?>(DA, this, "_Show Targets");
            double? backgroundOpacity = GhDataAccessHelper.Fetch<double?>(DA, this, "_Background Opacity");
            double? extraPaddingAfterNested = GhDataAccessHelper.Fetch<double?>(DA, this, "_ExtraPaddingAfterNested");
            string barFont = GhDataAccessHelper.Fetch<string>(DA, this, "_BarFont");
            string tooltipFont = GhDataAccessHelper.Fetch<string>(DA, this, "_TooltipFont");
            // This is fetched as a plain bool rather than a nullable one, unlike the other flags,
            // so it always carries a concrete value.
            bool showPins = GhDataAccessHelper.Fetch<bool>(DA, this, "_ShowPins");

            // An empty or missing font name becomes null, so DashboardProperties never receives an
            // empty string for either font.
            if (string.IsNullOrEmpty(barFont))
                barFont = null;
            if (string.IsNullOrEmpty(tooltipFont))
                tooltipFont = null;

            // The arguments are positional, so their order must follow the DashboardProperties
            // constructor. Swapping two ints of the same type would compile but mix up the
            // settings.
            DashboardProperties dbProperties = new DashboardProperties(name, width, scale, fontSize, padding, lineHeight, horizontalOffset,
                frame, textVerticalOffset, pinAllToAllViewports, showTarget, backgroundOpacity, extraPaddingAfterNested, barFont,
                tooltipFont, showPins, null);
            // Index 0 is the only output registered in RegisterOutputParams.
            DA.SetData(0, dbProperties);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override Bitmap Icon => Icons.DashboardSettings;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this Guid, which comes from
        /// InternalGuid. Changing InternalGuid detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("a0fd108e-7c25-4c10-9c13-62af258aafe9");
    }
}

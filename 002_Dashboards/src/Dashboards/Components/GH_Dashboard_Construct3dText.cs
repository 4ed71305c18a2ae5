/*
 * Builds a Dashboard3dText from a text, a plane, a colour and a font size, and outputs it so it
 * can be plugged into a dashboard item's geometry input.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic;
using RENLAVIA.Dashboards.Resources;

namespace RENLAVIA.Dashboards.Components;

public class GH_Dashboard_Construct3dText : GH_DashboardComponent
{
    public GH_Dashboard_Construct3dText() : base(
        "Dashboard 3dText", "Dashboard 3dText", "Use me to create previewable 3d text in the viewport. " +
                                                "Connect me to the geometry input of a dashboard item",
        "Dashboards", ColorScheme.Secondary)
    {
    }
    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddTextParameter("Text", "Text", "Text", GH_ParamAccess.item);
        pManager.AddPlaneParameter("Plane", "Plane", "Plane", GH_ParamAccess.item);
        // The -1 default is passed on unchanged to Dashboard3dText when no size is connected.
        pManager[pManager.AddNumberParameter("FontSize", "Size", "Font size", GH_ParamAccess.item, -1)].Optional = true;
        // Black is used when no colour is connected.
        pManager[pManager.AddColourParameter("Color", "Color", "Color", GH_ParamAccess.item, Color.Black)].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Dashboard3dText", "Dashboard3dText", "3d text to connect to a dashboard items 'geometry' input", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // The constructor takes the colour before the size, so inputs are read as 0, 1, 3, 2
        // rather than in the order they were registered.
        Dashboard3dText text = new(
            GhDataAccessHelper.Fetch<string>(DA, this, 0)!,
            GhDataAccessHelper.Fetch<Rhino.Geometry.Plane>(DA, this, 1)!,
            GhDataAccessHelper.Fetch<Color>(DA, this, 3)!,
            GhDataAccessHelper.Fetch<double>(DA, this, 2)!
        );
        // The object is set directly on a generic output, so it goes out without a dedicated
        // Grasshopper parameter type.
        DA.SetData(0, text);
    }

    protected override Bitmap Icon => RENLAVIA.Dashboards.Resources.Icons.DashboardText;
    public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);
    public Guid InternalGuid => new("3833DD15-93D3-43F9-9A14-F708D2C754FB");
}

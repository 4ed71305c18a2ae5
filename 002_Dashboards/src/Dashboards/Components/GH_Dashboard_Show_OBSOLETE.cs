/*
 * Grasshopper component that passes a flattened list of dashboard items and optional properties to
 * a Dashboard, which draws an overlay in the Rhino viewport foreground. The Dashboard is created
 * when the component is added to a document. Each solve then sets its Enabled flag, Items and
 * properties, and switches its mouse callback along with it. The DrawForeground handler is
 * detached and reattached before every solve so it stays subscribed once. It is detached again
 * when the component leaves the document or the document context changes to anything but Loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.CorePublic.Dashboards;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.DocObjects;

namespace RENLAVIA.Dashboards.Components;

public enum DashboardDrawMode
{
    Viewport,
    Eto
}

[Obsolete]
public class GH_Dashboard_Show_OBSOLETE : Grasshopper_TemplatePublic
{
    #region Constructor
    public GH_Dashboard_Show_OBSOLETE() : base(
        "Dashboard Show",
        "D-show",
        "Show the dashboards!",
        ConfigCorePublic.Subcategories.Dashboard,
        ColorScheme.Dashboards,
        "")
    {
        PathToExample = @"\\fileserver.example\Sectors\02-Parametric Design\_04 IO Development\04 Grasshopper\05 Designer\Dashboards\Dashboard Test.gh";
        PathToGif = @"\\fileserver.example\Sectors\02-Parametric Design\_04 IO Development\04 Grasshopper\05 Designer\Dashboards\Dashboards.png";
    }
    #endregion

    #region Register Input and Output Parameters
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // Items
        int i1 = pManager.AddGenericParameter("Items", "Items", "Items", GH_ParamAccess.list);
        // Flatten merges every branch into one list, so a single solve sees all items whatever the
        // tree shape.
        pManager[i1].DataMapping = GH_DataMapping.Flatten;
        pManager[i1].Optional = true;

        // Properties
        int i2 = pManager.AddGenericParameter("_Properties", "_Props", "Properties from a properties component", GH_ParamAccess.item);
        pManager[i2].Optional = true;

        // Boolean _Enable
        int i3 = pManager.AddBooleanParameter("_Enable", "_Enable", "Enable", GH_ParamAccess.item, true);
        pManager[i3].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
    }
    #endregion

    #region Local fields & Methods
    /// <summary>
    /// Holds the last solved toggle value so DrawViewportMeshes can check it between solves.
    /// </summary>
    private bool enable;
    private Dashboard dashboard;

    public override Grasshopper.Kernel.GH_Exposure Exposure => GH_Exposure.hidden;
    #endregion

    #region Internal container
    public override void AddedToDocument(GH_Document document)
    {
        // SolveInstance uses this instance directly, so it depends on AddedToDocument having run
        // first.
        dashboard = new Dashboard(this, null);
        base.AddedToDocument(document);
    }
    #endregion

    /// <summary>
    /// Reused across solves and cleared at the start of each, so items from a previous solve never
    /// linger.
    /// </summary>
    private readonly List<DashboardItem> items = new(8);
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        items.Clear();
        DA.GetDataList(0, items);

        // If the optional input carries no data, this default instance is what gets imported.
        var properties = new DashboardProperties();
        DA.GetData(1, ref properties);

        // enable button
        enable = true;
        // Reset to true just before reading, so an unconnected toggle leaves the dashboard
        // enabled.
        DA.GetData(2, ref enable);

        if (enable)
        {
            // An empty item list turns the dashboard and its mouse callback off, the same as a
            // false toggle.
            if (items != null && items.Count > 0)
            {
                dashboard.Enabled = true;
                dashboard.Items = items;
                dashboard.ImportProperties(properties);
                dashboard.SetOwnerOnItems();
                if (dashboard.MouseCallback != null)
                {
                    dashboard.MouseCallback.Enabled = true;
                }
            }
            else
            {
                dashboard.Enabled = false;
                if (dashboard.MouseCallback != null)
                {
                    dashboard.MouseCallback.Enabled = false;
                }

            }
        }
        else
        {
            dashboard.Enabled = false;
            if (dashboard.MouseCallback != null)
            {
                dashboard.MouseCallback.Enabled = false;
            }
        }
        Message = $"{RunCount} Dashboards";
    }

    public override void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        if (dashboard != null)
        {
            // Turns the dashboard back on at each preview redraw when the last solve enabled it
            // with items and the component is visible and unlocked. This undoes DrawForeground
            // switching it off.
            if (enable == true && !Hidden && !Locked && items.Count > 0)
            {
                dashboard.Enabled = true;
                dashboard.MouseCallback.Enabled = true;
            }
        }
        base.DrawViewportMeshes(args);
    }

    private void DrawForeground(object sender, DrawEventArgs e)
    {
        if (dashboard != null)
        {
            // A hidden or locked component turns the dashboard off here and draws nothing until a
            // redraw re-enables it.
            if (dashboard.Enabled == true && !Hidden && !Locked)
            {
                dashboard.DrawDashboardOverlay(e.Display);
                dashboard.MouseCallback.Enabled = true;
            }
            else
            {
                dashboard.Enabled = false;
            }
        }
    }

    public override void RemovedFromDocument(GH_Document document)
    {
        base.RemovedFromDocument(document);
        if (dashboard.MouseCallback != null)
        {
            dashboard.MouseCallback.Enabled = false;
        }
        // Later foreground or context-change calls check for null and skip their work.
        dashboard = null;
        DisplayPipeline.DrawForeground -= DrawForeground;
    }

    public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
    {
        if (dashboard != null)
        {
            dashboard.Enabled = false;
            // Unsubscribing first means the subscription added on Loaded never stacks. Any other
            // context leaves the handler detached and the dashboard disabled.
            DisplayPipeline.DrawForeground -= DrawForeground;

            if (context == GH_DocumentContext.Loaded)
            {
                DisplayPipeline.DrawForeground += DrawForeground;
                dashboard.Enabled = true;
            }
        }
    }

    protected override void BeforeSolveInstance()
    {
        // Removing before adding keeps exactly one subscription across repeated solves. Removing
        // an absent handler does nothing.
        DisplayPipeline.DrawForeground -= DrawForeground;
        DisplayPipeline.DrawForeground += DrawForeground;
    }
    #region Icon & Ids
    protected override Bitmap Icon => Resources.Icons.DashboardShow;

    public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

    public Guid InternalGuid => new("9f981c6e-45a3-44b8-a998-13d3d50dfe0e");
    #endregion
}

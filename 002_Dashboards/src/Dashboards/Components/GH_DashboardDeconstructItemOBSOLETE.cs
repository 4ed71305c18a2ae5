/*
 * Reads one dashboard item and copies its stored properties to eighteen outputs, one output per
 * property. The component is hidden and its constructor is marked obsolete. SolveInstance does all
 * the work in one pass per input item and keeps no state between iterations.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;

namespace RENLAVIA.Dashboards.Components;

public class GH_DashboardDeconstructItemOBSOLETE : Grasshopper_TemplatePublic
{
  [Obsolete("You can now use the construct dashboard item")]
  public GH_DashboardDeconstructItemOBSOLETE() : base("Dashboard Deconstruct Item", "Dashboard Deconstruct Item", "Gets the properties from a dashboard item", ConfigCorePublic.Subcategories.Dashboard, RENLAVIA.CorePublic.ColorScheme.Experimental1) { }

  /// <summary>
  /// Hidden exposure keeps the component off the toolbar panels, while instances already placed
  /// still solve.
  /// </summary>
  public override GH_Exposure Exposure { get; } = GH_Exposure.hidden;

  protected override void RegisterInputParams(GH_InputParamManager pManager)
  {
    // The input is generic, so any kind of data can arrive here; the typed fetch in SolveInstance
    // decides whether it is a dashboard item.
    pManager.AddGenericParameter("DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
  }

  protected override void RegisterOutputParams(GH_OutputParamManager pManager)
  {
    // Outputs are positional. SolveInstance writes them by index, so inserting or reordering a
    // parameter here shifts the meaning of every SetData call below it.
    pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item);
    pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item);
    pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item);
    pManager.AddTextParameter("ValueFormatted", "ValueFormatted", "ValueFormatted", GH_ParamAccess.item);
    pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item);
    pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item);
    pManager.AddBooleanParameter("CapMinMax", "CapMinMax", "CapMinMax", GH_ParamAccess.item);
    pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item);
    pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item);
    // Outputs 9 and 11 are lists and are filled with SetDataList from whole collections; the
    // others take a single value.
    pManager.AddGenericParameter("_Sub items", "_Sub items", "Sub items, input items here to nest them into the collapsable structure.", GH_ParamAccess.list);
    pManager.AddBooleanParameter("_Show sub", "_Show sub", "Determines whether to collabse the subtargets by default", GH_ParamAccess.item);
    pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list);
    pManager.AddTextParameter("_units", "_units", "units to show on mouse over etc", GH_ParamAccess.item);
    pManager.AddIntegerParameter("_decimals", "_decimals", "accuracy in decimals.  type 3 for 0.000, and -4 for 10000", GH_ParamAccess.item);
    pManager.AddGenericParameter("_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item);
    pManager.AddGeometryParameter("_Associated Geo", "_Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component", GH_ParamAccess.list);
    pManager.AddIntegerParameter("NestedDepth", "NestedDepth", "NestedDepth", GH_ParamAccess.item);
    pManager.AddGenericParameter("Parent", "Parent", "Parent", GH_ParamAccess.item);
  }

  protected override void SolveInstance(IGH_DataAccess DA)
  {
    // When Fetch yields null, every output stays empty for this iteration.
    var item = DA.Fetch<DashboardItem>(this, 0);
    if (item == null)
      return;

    // Each index matches the registration order above; for example, 13 receives Digits for the
    // _decimals output.
    DA.SetData(0, item.Name);
    DA.SetData(1, item.Description);
    DA.SetData(2, item.Value);
    DA.SetData(3, item.ValueFormatted);
    DA.SetData(4, item.MinValue);
    DA.SetData(5, item.MaxValue);
    DA.SetData(6, item.CapMinMax);
    DA.SetData(7, item.Color);
    DA.SetData(8, item.TextColor);
    DA.SetDataList(9, item.Children);
    DA.SetData(10, item.ShowChildren);
    DA.SetDataList(11, item.Targets);
    DA.SetData(12, item.Units);
    DA.SetData(13, item.Digits);
    // Indices 15 to 17 feed the associated geometry, nested depth and parent outputs.
    DA.SetDataList(15, item.AssociatedGeometry);
    DA.SetData(16, item.NestedDepth);
    DA.SetData(17, item.Parent);
  }

  /// <summary>
  /// The public GUID is obtained by passing InternalGuid through GetPublicGuid. Grasshopper
  /// identifies saved components by this GUID, so changing the string detaches instances already
  /// stored in documents.
  /// </summary>
  public override Guid ComponentGuid => GetPublicGuid(InternalGuid);
  public Guid InternalGuid => new("526A1085-376B-4B6D-B215-2F66B89A5FB0");

  protected override Bitmap Icon => Resources.Icons.DashboardItem;
}

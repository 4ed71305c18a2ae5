/*
 * Builds a dashboard item from a name, value, range, colours, targets, units and associated
 * geometry. It can nest child items under the new item and can layer its inputs over an inherited
 * item. Each solve iteration reads the inputs, warns about repeated children, resolves the value
 * from the -1337 sentinel, creates the item, links the children to it as parent and outputs it.
 * The allItems field collects the items made during one solution and is cleared at the first
 * iteration; the context-menu export passes that list on. The default colour is fixed when the
 * component is added to a document and replaces an empty colour input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;

namespace RENLAVIA.Dashboards.Components;

[Obsolete]
public class GH_Dashboard_ConstructItem_ALSO_ALSO_ALSO_OBSOLETE : Grasshopper_TemplatePublic
{
  public override GH_Exposure Exposure { get; } = GH_Exposure.hidden;

  /// <summary>
  /// Holds the items produced by the iterations of the current solution. It is reset when RunCount
  /// is 1 and read by the Export Data menu item.
  /// </summary>
  private List<DashboardItem> allItems = new();

  public GH_Dashboard_ConstructItem_ALSO_ALSO_ALSO_OBSOLETE() : base("Dashboard Item", "Dashboard Item", "Constructs a Dashboard Item. Can be nested. Copy the component if you wish another default color", "Dashboards", RENLAVIA.CorePublic.ColorScheme.Experimental1) { }

  protected override void RegisterInputParams ( GH_InputParamManager pManager )
  {
    var p0 = pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item, "");
    pManager[p0].Optional = true;

    var p1 = pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item, "");
    pManager[p1].Optional = true;

    // -1337 is a sentinel meaning that no value was supplied. SolveInstance swaps it for the
    // inherited item's value, or for 0.
    var p2 = pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item, -1337);
    pManager[p2].Optional = true;

    var p3 = pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item, 0);
    pManager[p3].Optional = true;

    var p4 = pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item, 100);
    pManager[p4].Optional = true;

    // The Color.Empty default has the name "0", which SolveInstance replaces with defaultColor.
    var p5 = pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item, Color.Empty);
    pManager[p5].Optional = true;

    var p6 = pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item);
    pManager[p6].Optional = true;

    var p7 = pManager.AddParameter(new GH_DashboardItemParam(), "_Sub items", "_Sub items", "Sub items, input items here to nest them into the collapsable structure.", GH_ParamAccess.list);
    pManager[p7].Optional = true;

    var p8 = pManager.AddBooleanParameter("_Show sub", "_Show sub", "Determines whether to collabse the subtargets by default", GH_ParamAccess.item, true);
    pManager[p8].Optional = true;

    var p9 = pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list);
    pManager[p9].Optional = true;

    var p10 = pManager.AddTextParameter("_units", "_units", "units to show on mouse over etc", GH_ParamAccess.item, "");
    pManager[p10].Optional = true;

    // This input keeps no index variable; the loop below is what makes it optional, as it also
    // does for _Associated Geo.
    pManager.AddTextParameter("_preUnits", "_preUnits", "item to show before units, on mouse over etc\nCould be 'area' so the output became:\n'building 1    area: 4m2'", GH_ParamAccess.item, "");
    pManager[p10].Optional = true;

    var p11 = pManager.AddIntegerParameter("_decimals", "_decimals", "accuracy in decimals.  type 3 for 0.000, and -4 for 10000", GH_ParamAccess.item, 1);
    pManager[p11].Optional = true;

    var p12 = pManager.AddBooleanParameter("_showValues", "_showValues", "Append \"155m2\" to the name to show values", GH_ParamAccess.item, false);
    pManager[p12].Optional = true;

    var p13 = pManager.AddGenericParameter("_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item);
    pManager[p13].Optional = true;

    // -1 means no transparency override and is turned into null before the item is built.
    var p14 = pManager.AddNumberParameter("_Mesh Transparency", "_Mesh Transparency", "Input [0 - 1] transparency override for the preview mesh.", GH_ParamAccess.item, -1);
    pManager[p14].Optional = true;

    var p15 = pManager.AddIntegerParameter("_Show Child Geometries", "_Show Child Geometries", "On mouse over, automatically also show the geometries of nested items? Default is 0 (false). Input 2 for 2 levels, 3 for 3 levels of nesting..", GH_ParamAccess.item, 0);
    pManager[p15].Optional = true;

    pManager.AddGeometryParameter("_Associated Geo", "_Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component\nIf you like you can apply vertex alphas to control transparency. Otherwise use the mesh transparency input to override all vertex alphas.\nMeshes with no colorvertices will be shown with edges and meshes with colorvertices will be shown without edges.\n(This might be subject to change in an update)", GH_ParamAccess.list);

    var p16 = pManager.AddBooleanParameter("_pinPreview", "_pinPreview", "pin the preview to the active 3d viewport", GH_ParamAccess.item, false);
    pManager[p16].Optional = true;

    // Marks every registered input optional, whatever the individual settings above, so the
    // component solves with any subset of inputs connected.
    for (var i = 0; i < pManager.ParamCount; i++)
    {
      pManager[i].Optional = true;
    }
  }

  protected override void RegisterOutputParams ( GH_OutputParamManager pManager )
  {
    pManager.AddGenericParameter("DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
  }

  /// <summary>
  /// Assigned from ColorHelper.GetNextColor in AddedToDocument and used wherever the colour input
  /// has the name "0".
  /// </summary>
  private Color defaultColor;

  public override void AddedToDocument ( GH_Document document )
  {
    defaultColor = CorePublic.ColorHelper.GetNextColor();
    base.AddedToDocument(document);
  }

  protected override void SolveInstance ( IGH_DataAccess DA )
  {
    // RunCount is 1 on the first iteration of a solution, so the list is emptied once and then
    // filled by every iteration that reaches the output.
    if (RunCount == 1)
      allItems.Clear();

    var name = string.Empty; DA.GetData(0, ref name);
    var description = string.Empty; DA.GetData(1, ref description); if (string.IsNullOrEmpty(description)) description = "";
    var value = 0d; DA.GetData(2, ref value);
    var minValue = 0d; DA.GetData(3, ref minValue);
    var maxValue = 0d; DA.GetData(4, ref maxValue);
    var color = Color.Empty; DA.GetData(5, ref color);

    if (color.Name == "0")   // "0" color is transparent, we color and inherit from defaults
      color = defaultColor;

    var textColor = Color.White; DA.GetData(6, ref textColor);
    var childrenItems = new List<DashboardItem>();
    DA.GetDataList(7, childrenItems);

    // hashset check for any duplicates of exactly the same items.
    var uniqueMatches = new HashSet<DashboardItem>();
    // Duplicates are found when HashSet.Add returns false. The check covers the direct children
    // and every descendant returned by GetAll(false), so the same item reached through two parents
    // is also reported, labelled as parent -> item -> child.
    var duplicates = new List<string>();
    foreach (var subItem in childrenItems)
    {
      if (subItem is null)
        continue;

      if (!uniqueMatches.Add(subItem))
        duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}");

      foreach (var childItem in subItem.GetAll(false))
      {
        if (childItem is null) continue;
        if (!uniqueMatches.Add(childItem)) duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}-> {childItem.Name}");
      }
    }

    if (duplicates.Count > 0)
    {
      // Only the first ten duplicate labels are listed, each quoted on its own line.
      AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Items:\n- \"" + string.Join("\"\n- \"", duplicates.Take(10)) + "\"\nAlready exists in the table. It seems that you added the same item twice.\nThis can cause trouble in summing numbers and also the mouse-over part of the dashboard.");
    }

    // Null entries were skipped in the check above and are dropped here before they become
    // children.
    childrenItems = childrenItems.Where(c => c != null).ToList();
    var showChildItems = false; DA.GetData(8, ref showChildItems);
    var targets = new List<DashboardTarget>(); DA.GetDataList(9, targets);
    var units = string.Empty; DA.GetData(10, ref units);
    var preUnits = string.Empty; DA.GetData(11, ref preUnits);
    var digits = 1; DA.GetData(12, ref digits);
    var showValues = false; DA.GetData(13, ref showValues);
    DashboardItem inheritItem = null;
    DA.GetData(14, ref inheritItem);

    // Inside this branch the name is known to be empty, so the return is always taken and no item
    // is output for this iteration. Only an inherited item lets an unnamed component proceed.
    if (inheritItem == null && string.IsNullOrEmpty(name))     // no name and no dashboard item to inherit
    {
      if (string.IsNullOrEmpty(name))
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Name failed to collect data");
      if (value == -1337)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Value failed to collect data");
      if (string.IsNullOrEmpty(name) || value == -1337)
        return;
    }

    // Example: with Value unconnected and an inherited Value of 42, the value becomes 42; with no
    // inherited item it becomes 0. Any explicit Value other than -1337 is kept as given.
    if (inheritItem != null && value == -1337)
      value = inheritItem.Value;
    if (value == -1337)
      value = 0;

    // The value is nullable so that the -1 default can be mapped to null, meaning no mesh
    // transparency override.
    double? meshAlpha = -1D;
    DA.GetData(15, ref meshAlpha);
    if (meshAlpha == -1)
      meshAlpha = null;
    // This input sets how many levels of nested items also show their geometry on mouse over; 0
    // shows only this item's own geometry.
    var showChildGeo = DA.Fetch<int>(this, 16);
    var associatedGeo = new List<IGH_GeometricGoo>(); DA.GetDataList(17, associatedGeo);
    var pinnedPreview = false; DA.GetData(18, ref pinnedPreview);
    // Collects the referenced object IDs of the non-null geometry and stores them on the item as
    // RhinoGuids.
    var associatedIDs = associatedGeo.Where(g => g != null).Select(g => g.ReferenceID).ToList();

    // The item is first built from the direct inputs. When an inherited item exists, it is
    // replaced below, so any property set in this initializer must be set again there.
    var item = new DashboardItem(name, description, minValue, maxValue, value, true, color, textColor, 0,
      null, null, null, null, null, meshAlpha, associatedGeo, null)
    {
      Targets = targets,
      ShowChildren = showChildItems,
      Units = units,
      PreUnits = preUnits,
      Digits = digits,
      RhinoGuids = associatedIDs,
      Component = this,
      ShowValueInName = showValues,
      PreviewNestedGeometriesDepth = showChildGeo,
      PinnedPreview = pinnedPreview ? DashboardItem.PinPreviewMode.AlwaysOn : DashboardItem.PinPreviewMode.Off
    };

    if (inheritItem != null)
    {
      // FromAnother takes the inherited item as its base together with this component's inputs.
      // Properties that are not passed as arguments are assigned again on the following lines.
      item = DashboardItem.FromAnother(inheritItem, name, description, minValue, maxValue, value, showChildItems, color, textColor,
        0, null, associatedGeo, null, true, meshAlpha, null, null, digits, preUnits, units);
      item.Component = this;
      item.ShowValueInName = showValues;
      item.PreviewNestedGeometriesDepth = showChildGeo;
      item.PinnedPreview = pinnedPreview ? DashboardItem.PinPreviewMode.AlwaysOn : DashboardItem.PinPreviewMode.Off;
      // Targets are replaced only when some are connected, so an empty input keeps whatever
      // FromAnother produced.
      if (targets.Count > 0) item.Targets = targets;
    }

    // Runs for both branches. Setting Parent links each child back to the new item, which is the
    // name that later duplicate labels read.
    item.Children.AddRange(childrenItems);
    foreach (var child in childrenItems)
      child.Parent = item;

    DA.SetData(0, item);  // output the item!
    allItems.Add(item);

    // A single iteration shows the item's name, formatted value and units; more than one iteration
    // shows only the count.
    if (RunCount <= 1) Message = $"{item.Name}: {item.ValueFormatted} {item.Units}";
    else Message = $"{RunCount} items";
  }

  protected override Bitmap Icon => Resources.Icons.DashboardItem;

  public override Guid ComponentGuid => GetPublicGuid(InternalGuid);
  public Guid InternalGuid => new("cc1e2bc6-fff8-ab31-89cc-2235ef20359c");

  public override void AppendAdditionalMenuItems ( System.Windows.Forms.ToolStripDropDown menu )
  {
    var exportDialog = new System.Windows.Forms.ToolStripMenuItem("Export Data...");
    exportDialog.Click += ( s, ev ) =>
    {
      // Exports every item collected during the most recent solution, not only the one shown in
      // Message.
      DashboardExport.ExportDashboardItemDialog(allItems);
    };
    exportDialog.Image = Resources.Icons.Save;
    menu.Items.Add(exportDialog);

    // The base class's menu entries are appended after the export item.
    base.AppendAdditionalMenuItems(menu);
  }
}

/*
 * Grasshopper component that builds one DashboardItem per solution iteration from twenty optional
 * inputs; SolveInstance reads the first nineteen back by position, so their registration order is
 * the contract between the two methods. Each item either starts fresh or starts from an inherited
 * item, and this component's inputs then override its values. Connected sub items become its
 * children and get their Parent set to it. Every item built during one solution is collected in
 * allItems, which is cleared on the first iteration and read by the Export Data menu entry.
 */
using Grasshopper.Kernel;
using GH_IO.Serialization;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.Linq;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace RENLAVIA.Dashboards.Components;
[Obsolete]
public class GH_Dashboard_ConstructItemOBSOLETE : Grasshopper_TemplatePublic
{
	/// <summary>
	/// Fill color used when the _Color input is left unset; assigned in AddedToDocument.
	/// </summary>
	private Color defaultColor;
	/// <summary>
	/// Items built during the current solution, one per iteration; read when the export menu entry
	/// is clicked.
	/// </summary>
	private List<DashboardItem> allItems = [];

    public GH_Dashboard_ConstructItemOBSOLETE()
		: base("Dashboard Item", "Dashboard Item", "Constructs a Dashboard Item. Can be nested. Copy the component if you wish another default color", ConfigCorePublic.Subcategories.Dashboard, ColorScheme.DataInput, "")
	{
		base.PathToExample = "\\\\fileserver.example\\Sectors\\02-Parametric Design\\_04 IO Development\\04 Grasshopper\\05 Examples\\Dashboards";
		base.PathToGif = "\\\\fileserver.example\\Sectors\\02-Parametric Design\\_04 IO Development\\04 Grasshopper\\05 Examples\\Dashboards\\Dashboard3.gif";
	}

	/// <summary>
	/// Hidden keeps the component off the toolbar while the class still exists for documents that
	/// contain it.
	/// </summary>
	public override GH_Exposure Exposure => GH_Exposure.hidden;

	protected override void RegisterInputParams(GH_InputParamManager pManager)
	{
		// SolveInstance reads inputs 0 to 18 by index, so inserting or reordering a parameter here
		// shifts every later read; only the bake layer input is looked up by name.
		int nameIndex = pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item, "");
		pManager[nameIndex].Optional = true;

		int descriptionIndex = pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item, "");
		pManager[descriptionIndex].Optional = true;

		// The default -1337.0 marks "no value given": SolveInstance tests for it to warn, to take
		// the inherited item's value, or to fall back to 0.
		int valueIndex = pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item, -1337.0);
		
		pManager[valueIndex].Optional = true;
		int minValueIndex = pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item, 0.0);
		
		pManager[minValueIndex].Optional = true;
		int maxValueIndex = pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item, 100.0);
		
		pManager[maxValueIndex].Optional = true;
		
		// Color.Empty as default lets SolveInstance detect an unset color and substitute
		// defaultColor.
		int colorIndex = pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item, Color.Empty);
		
		pManager[colorIndex].Optional = true;
		int textColorIndex = pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item);
		
		pManager[textColorIndex].Optional = true;
		
		int subItemsIndex = pManager.AddParameter(new GH_DashboardItemParam(), "_Sub items", "_Sub items", "Sub items, input items here to nest them into the collapsable structure.", GH_ParamAccess.list);
		pManager[subItemsIndex].Optional = true;
		
		int showSubIndex = pManager.AddBooleanParameter("_Show sub", "_Show sub", "Determines whether to collabse the subtargets by default", GH_ParamAccess.item, val: true);
		pManager[showSubIndex].Optional = true;
		
		int targetsIndex = pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list);
		
		pManager[targetsIndex].Optional = true;
		int unitsIndex = pManager.AddTextParameter("_units", "_units", "units to show on mouse over etc", GH_ParamAccess.item, "");
		
		pManager[unitsIndex].Optional = true;
		pManager.AddTextParameter("_preUnits", "_preUnits", "item to show before units, on mouse over etc\nCould be 'area' so the output became:\n'building 1    area: 4m2'", GH_ParamAccess.item, "");
		pManager[unitsIndex].Optional = true;
		
		int decimalsIndex = pManager.AddIntegerParameter("_decimals", "_decimals", "accuracy in decimals.  type 3 for 0.000, and -4 for 10000", GH_ParamAccess.item, 1);
		
		pManager[decimalsIndex].Optional = true;
		int showValuesIndex = pManager.AddBooleanParameter("_showValues", "_showValues", "Append \"155m2\" to the name to show values", GH_ParamAccess.item, val: false);
		
		pManager[showValuesIndex].Optional = true;
		int inheritItemIndex = pManager.AddGenericParameter("_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item);
		pManager[inheritItemIndex].Optional = true;
		
		// The default -1 means no override; SolveInstance turns it into null.
		int meshTransparencyIndex = pManager.AddNumberParameter("_Mesh Transparency", "_Mesh Transparency", "Input [0 - 1] transparency override for the preview mesh.", GH_ParamAccess.item, -1.0);
		pManager[meshTransparencyIndex].Optional = true;
		
		int showChildGeometriesIndex = pManager.AddIntegerParameter("_Show Child Geometries", "_Show Child Geometries", "On mouse over, automatically also show the geometries of nested items? Default is 0 (false). Input 2 for 2 levels, 3 for 3 levels of nesting..", GH_ParamAccess.item, 0);
		pManager[showChildGeometriesIndex].Optional = true;
		
		pManager.AddGeometryParameter("_Associated Geo", "_Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component\nIf you like you can apply vertex alphas to control transparency. Otherwise use the mesh transparency input to override all vertex alphas.\nMeshes with no colorvertices will be shown with edges and meshes with colorvertices will be shown without edges.\n(This might be subject to change in an update)", GH_ParamAccess.list);
		
		int pinPreviewIndex = pManager.AddBooleanParameter("_pinPreview", "_pinPreview", "pin the preview to the active 3d viewport", GH_ParamAccess.item, val: false);
		pManager[pinPreviewIndex].Optional = true;
		
		int bakeLayerIndex = pManager.AddTextParameter("_Prefered Bake Layer", "_Pref", "Prefered layer to be used for baking when right clink and selcet bake", GH_ParamAccess.item);
		pManager[bakeLayerIndex].Optional = true;
		
		// Marks every input optional, including _preUnits and _Associated Geo, which are not
		// marked individually above, so the component solves with nothing connected.
		for (int i = 0; i < pManager.ParamCount; i++)
		{
			pManager[i].Optional = true;
		}
	}

	protected override void RegisterOutputParams(GH_OutputParamManager pManager)
	{
		pManager.AddGenericParameter("DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
	}

	public override void AddedToDocument(GH_Document document)
	{
		// Picked each time the component is added to a document, so a copied component gets its
		// own next color from ColorHelper.
		defaultColor = ColorHelper.GetNextColor();
		base.AddedToDocument(document);
	}

	protected override void SolveInstance(IGH_DataAccess DA)
	{
		// RunCount is 1 on the first iteration of a solution, so allItems is reset once per
		// solution and then grows by one item per iteration.
		if (base.RunCount == 1)
		{
			allItems.Clear();
		}
		string name = string.Empty;
		DA.GetData(0, ref name);
		string description = string.Empty;
		DA.GetData(1, ref description);
		if (string.IsNullOrEmpty(description))
		{
			description = "";
		}
		double value = 0.0;
		DA.GetData(2, ref value);
		double minValue = 0.0;
		DA.GetData(3, ref minValue);
		double maxValue = 0.0;
		DA.GetData(4, ref maxValue);
		Color color = Color.Empty;
		DA.GetData(5, ref color);
		// An unconnected color keeps Color.Empty, whose Name is "0", so the component's
		// defaultColor is used instead.
		if (color.Name == "0")
		{
			color = defaultColor;
		}
		// White stays when _TextColor has no data, because that input has no default value.
		Color textColor = Color.White;
		DA.GetData(6, ref textColor);
		List<DashboardItem> subItems = new List<DashboardItem>();
		DA.GetDataList(7, subItems);
		// Read by parameter name rather than index; a null result is replaced by a fixed layer
		// name when the item is built.
		string bakeLayer = GhDataAccessHelper.Fetch<string>(DA, this, "_Prefered Bake Layer");
		// Every sub item and each element of its GetAll() pass through one set, and anything seen
		// before is recorded as a duplicate. Example: wiring the same item twice records it on its
		// second occurrence.
		HashSet<DashboardItem> added = [];
		List<string> duplicates = [];
		foreach (var item in subItems)
		{
			if (item == null)
				continue;
			
			if (!added.Add(item))
			{
				duplicates.Add($"{item.Parent?.Name} -> {item.Name}");
			}
			
			foreach (var child in item.GetAll())
			{
				if(child == null) continue;
				if (!added.Add(child))
				{
					duplicates.Add($"{item.Parent?.Name} -> {item.Name}-> {child.Name}");
				}
			}
		}

		if (duplicates.Count > 0)
		{
			// Only the first ten duplicates are listed, and the item is still built.
			AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Items:\n- \"" + string.Join("\"\n- \"", duplicates.Take(10)) +
				                              "\"\nAlready exists in the table. It seems that you added the same item twice.\nThis can cause trouble in summing numbers and also the mouse-over part of the dashboard.");
		}
		// Null entries are dropped after the duplicate scan, which skips them anyway, so they
		// never become children.
		subItems = subItems.Where(c => c != null).ToList();
		
		bool showChildren = false;
		DA.GetData(8, ref showChildren);
		List<DashboardTarget> targets = new List<DashboardTarget>();
		DA.GetDataList(9, targets);

		string units = string.Empty;
		DA.GetData(10, ref units);
		string preUnits = string.Empty;
		DA.GetData(11, ref preUnits);

		int digits = 1;
		DA.GetData(12, ref digits);
		bool showValueInName = false;
		DA.GetData(13, ref showValueInName);
		DashboardItem inheritItem = null;
		DA.GetData(14, ref inheritItem);
		
		// Without an inherited item, an empty name ends the iteration with a warning and no
		// output; a missing value is reported in the same case.
		if (inheritItem == null && string.IsNullOrEmpty(name))
		{
			if (string.IsNullOrEmpty(name))
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Name failed to collect data");
			}

			if (value == -1337.0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Value failed to collect data");
			}

			if (string.IsNullOrEmpty(name) || value == -1337.0)
			{
				return;
			}
		}

		// An inherited item supplies the value when none was given; without one the marker becomes
		// 0.
		if (inheritItem != null && value == -1337.0)
		{
			value = inheritItem.Value;
		}

		if (value == -1337.0)
		{
			value = 0.0;
		}

		// The input default -1 becomes null, so the item gets no transparency override, while
		// other values pass through. Example: 0.3 stays 0.3, and an untouched input gives null.
		double? meshTransparency = -1D;
		DA.GetData(15, ref meshTransparency);
		if (meshTransparency.HasValue)
		{
			if (meshTransparency == -1)
			{
				meshTransparency = null;
			}
		}

		// Position 16 is the _Show Child Geometries input.
		int nestedDepth = GhDataAccessHelper.Fetch<int>(DA, this, 16);

		List<IGH_GeometricGoo> assocGeo = [];
		DA.GetDataList(17, assocGeo);
		bool pinPreview = false;
		DA.GetData(18, ref pinPreview);
		// Null geometries are skipped, and each remaining geometry contributes its ReferenceID.
		List<Guid> assocGuids = assocGeo.Where(g => g != null).Select(g => g.ReferenceID).ToList();
		
		// Built unconditionally, then replaced below when an inherited item is present.
		DashboardItem dashboardItem = new DashboardItem(name, description, minValue, maxValue, value, true, color, textColor, 0,
			null, null, null, null, null, meshTransparency, assocGeo, null)
		{
			Targets = targets, 
			ShowChildren = showChildren,
			Units = units, 
			PreUnits = preUnits, 
			Digits = digits, 
			RhinoGuids = assocGuids, 
			Component = this,
			ShowValueInName = showValueInName, 
			PreviewNestedGeometriesDepth = nestedDepth, 
			PinnedPreview = pinPreview?DashboardItem.PinPreviewMode.AlwaysOn:DashboardItem.PinPreviewMode.Off,
			PreferredBakeLayer = bakeLayer??"Dashboard_Outputs::DashboardItems"
		};
		
		// FromAnother starts from the inherited item with these inputs passed in, and the
		// properties it does not take are set again afterward. Targets replace the inherited ones
		// only when at least one is connected. The bake layer falls back from this input to the
		// inherited item's layer to the fixed default.
		if (inheritItem != null)
		{
			dashboardItem = DashboardItem.FromAnother(inheritItem, name, description, minValue, maxValue, value, showChildren, color, textColor, 0, null, assocGeo, null, capMinMax: true, meshTransparency, null, null, digits, preUnits, units);
			dashboardItem.Component = this;
			dashboardItem.ShowValueInName = showValueInName;
			dashboardItem.PreviewNestedGeometriesDepth = nestedDepth;
			dashboardItem.PinnedPreview = pinPreview ? DashboardItem.PinPreviewMode.AlwaysOn : DashboardItem.PinPreviewMode.Off;
			dashboardItem.PreferredBakeLayer = bakeLayer ?? inheritItem.PreferredBakeLayer ?? "Dashboard_Outputs::DashboardItems";
			if (targets.Count > 0) dashboardItem.Targets = targets;
		}
		

		// Runs after the final item is chosen, so each child's Parent points at the item that is
		// actually output; sub items are appended to any children the item already has.
		dashboardItem.Children.AddRange(subItems);
		foreach (DashboardItem child in subItems)
		{
			child.Parent = dashboardItem;
		}

		DA.SetData(0, dashboardItem);

		allItems.Add(dashboardItem);
		// A single iteration shows the item's name, formatted value and units on the component,
		// while several show only a count. Example: five names in a list give RunCount 5 and the
		// message "5 items".
		if(RunCount <= 1)
			Message = $"{dashboardItem.Name}: {dashboardItem.ValueFormatted} {dashboardItem.Units}";
		else
			Message = $"{RunCount} items";
	}

	protected override Bitmap Icon => Resources.Icons.DashboardItem;

	public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

	public Guid InternalGuid => new("92daabdf-2fc9-4b79-8c11-b58b63fa5e19");

	public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
	{
		var exportItem = new ToolStripMenuItem("Export Data...");
		exportItem.Click += delegate
		{
			// Exports whatever allItems holds at click time, which is the items of the most recent
			// solution.
			DashboardExport.ExportDashboardItemDialog(allItems);
		};
		exportItem.Image = Resources.Icons.Save;
		menu.Items.Add(exportItem);
		GH_DashboardComponent.AddExampleToMenu(menu);
		base.AppendAdditionalMenuItems(menu);
	}
}

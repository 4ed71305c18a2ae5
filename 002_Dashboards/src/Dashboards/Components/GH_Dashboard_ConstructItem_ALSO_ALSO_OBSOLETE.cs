/*
 * Builds a Grasshopper component that turns its inputs into one DashboardItem per iteration,
 * either new or derived from an inherited item, and outputs it. Input registration fixes the index
 * order, and SolveInstance reads each input back by that index. Items from the current solution
 * are collected in allItems, which the Export Data menu entry hands to the export dialog. A
 * default colour is taken once, when the component is added to a document. The class is marked
 * obsolete and hidden from the toolbar.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_ConstructItem_ALSO_ALSO_OBSOLETE : Grasshopper_TemplatePublic
    {

        /// <summary>
        /// Inputs are registered in a fixed order, from Name at index 0 to the associated geometry
        /// at index 16; SolveInstance reads them by these positions, so inserting or reordering a
        /// parameter shifts every later index.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            var index_Name = pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item, "");
            pManager[index_Name].Optional = true;

            var index_Description = pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item, "");
            pManager[index_Description].Optional = true;

            // -1337 marks "no value supplied": SolveInstance warns on it, replaces it with the
            // inherited item's value, or falls back to 0.
            var index_Value = pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item, -1337);
            pManager[index_Value].Optional = true;

            var index_MinValue = pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item, 0);
            pManager[index_MinValue].Optional = true;

            var index_MaxValue = pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item, 100);
            pManager[index_MaxValue].Optional = true;

            // Color.Empty is the "no colour" default; SolveInstance swaps it for the per-component
            // default colour.
            var index_Colour = pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item, Color.Empty);
            pManager[index_Colour].Optional = true;

            // With no default value, an unconnected input leaves SolveInstance's White fallback in
            // place.
            var index_TextColor = pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item);
            pManager[index_TextColor].Optional = true;

            var p_Index_subitems = pManager.AddParameter(new GH_DashboardItemParam(), "_Sub items", "_Sub items",
                "Sub items, input items here to nest them into the collapsable structure.",
                GH_ParamAccess.list);
            pManager[p_Index_subitems].Optional = true;

            var p_index_ShowChildren = pManager.AddBooleanParameter("_Show sub", "_Show sub",
                "Determines whether to collabse the subtargets by default", GH_ParamAccess.item, true);
            pManager[p_index_ShowChildren].Optional = true;

            var index_Targets = pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list);
            pManager[index_Targets].Optional = true;

            var index_Units = pManager.AddTextParameter(
                "_units",
                "_units",
                "units to show on mouse over etc",
                GH_ParamAccess.item,
                "");
            pManager[index_Units].Optional = true;

            var index_decimal = pManager.AddIntegerParameter(
                "_decimals",
                "_decimals",
                "accuracy in decimals.  type 3 for 0.000, and -4 for 10000",
                GH_ParamAccess.item,
                1);
            pManager[index_decimal].Optional = true;

            var index_ShowValues = pManager.AddBooleanParameter(
                "_showValues",
                "_showValues",
                "Append \"155m2\" to the name to show values",
                GH_ParamAccess.item,
                false);
            pManager[index_ShowValues].Optional = true;

            var index_Inherit = pManager.AddGenericParameter(
                "_Inherit Item",
                "_Inherit item",
                "Use this to input a dashboard item from simulations." +
                "\nWe will use default values from the inherited item and overrule with values from this component.",
                GH_ParamAccess.item);
            pManager[index_Inherit].Optional = true;

            // -1 means "no override" and becomes null in SolveInstance; other values are passed on
            // as the mesh transparency.
            var index_MeshOpacity = pManager.AddNumberParameter(
                "_Mesh Transparency",
                "_Mesh Transparency",
                "Input [0 - 1] transparency override for the preview mesh.",
                GH_ParamAccess.item,
                -1);
            pManager[index_MeshOpacity].Optional = true;

            var index_PreviewNested = pManager.AddIntegerParameter(
                "_Show Child Geometries",
                "_Show Child Geometries",
                "On mouse over, automatically also show the geometries of nested items? Default is 0 (false). Input 2 for 2 levels, 3 for 3 levels of nesting..",
                GH_ParamAccess.item,
                0);
            pManager[index_PreviewNested].Optional = true;



            var index_Geometry = pManager.AddGeometryParameter(
                "_Associated Geo",
                "_Geo",
                "associated geometry to highlight/select when mouse over.\n" +
                "A colored mesh will show vertex colors.\n" +
                "Other meshes will inherit color from component\n" +
                "If you like you can apply vertex alphas to control transparency. " +
                "Otherwise use the mesh transparency input to override all vertex alphas.\n" +
                "Meshes with no colorvertices will be shown with edges and meshes with colorvertices will be shown without edges.\n" +
                "(This might be subject to change in an update)",
                GH_ParamAccess.list
            );

            // Marks every registered parameter optional, which also covers the geometry input that
            // was not marked on its own.
            for (int i = 0; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "DashboardItem",
                "DashboardItem",
                "DashboardItem",
                GH_ParamAccess.item);
        }

        /// <summary>
        /// Set once per component instance, so a copied component draws the next colour from
        /// ColorHelper and gets a different default.
        /// </summary>
        Color defaultColor;
        public override void AddedToDocument(GH_Document document)
        {
            defaultColor = ColorHelper.GetNextColor();
            base.AddedToDocument(document);
        }

        /// <summary>
        /// Holds every item built in the current solution, one per iteration, for the export menu.
        /// </summary>
        List<DashboardItem> allItems = new List<DashboardItem>();
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // RunCount is 1 on the first iteration of a solution, so the list is reset there and
            // then grows over the remaining iterations.
            if (RunCount == 1)
            {
                allItems.Clear();
            }

            #region Inputs

            var name = string.Empty;
            DA.GetData(0, ref name);

            var description = string.Empty;
            DA.GetData(1, ref description);
            if (string.IsNullOrEmpty(description))
                description = "";

            var value = 0.0;
            DA.GetData(2, ref value);

            var minValue = 0.0;
            DA.GetData(3, ref minValue);

            var maxValue = 0.0;
            DA.GetData(4, ref maxValue);

            var colour = Color.Empty;
            DA.GetData(5, ref colour);

            // A colour whose ARGB value is zero, such as Color.Empty, has the name "0", so an
            // unset colour input falls back to defaultColor.
            if (colour.Name == "0")
            {
                colour = defaultColor;
            }

            var textColor = Color.White;
            DA.GetData(6, ref textColor);

            var subItems = new List<DashboardItem>();
            DA.GetDataList(7, subItems);

            // Each sub item and each item returned by its GetAll is added to one set; a second add
            // of an equal item records a "parent -> name" path, so an item nested both directly
            // and inside another sub item is reported.
            var found = new HashSet<DashboardItem>();
            var duplicates = new List<string>();
            foreach (var subItem in subItems)
            {
                if (subItem == null) continue;
                if (!found.Add(subItem))
                {
                    duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}");
                }
                foreach (var sub in subItem.GetAll())
                {
                    if (sub == null) continue;
                    if (!found.Add(sub))
                    {
                        duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}-> {sub.Name}");
                    }
                }
            }

            if (duplicates.Count > 0)
            {
                // Only the first 10 duplicate paths are listed; this is an error message, but the
                // solve continues and the item is still built.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"" +
                    $"Items:\n" +
                    $"- \"{string.Join("\"\n- \"", duplicates.Take(10))}\"\n" +
                    $"Already exists in the table. It seems that you added the same item twice.\n" +
                    $"This can cause trouble in summing numbers and also the mouse-over part of the dashboard.");
            }

            // Null entries are dropped only after the duplicate check, which skips them too, so
            // they never become children.
            subItems = subItems.Where(c => c is not null).ToList();


            var showSubTargets = false;
            DA.GetData(8, ref showSubTargets);

            var targets = new List<DashboardTarget>();
            DA.GetDataList(9, targets);

            var units = string.Empty;
            DA.GetData(10, ref units);

            int digits = 1;
            DA.GetData(11, ref digits);

            var showValueInName = false;
            DA.GetData(12, ref showValueInName);


            DashboardItem existing = null;
            DA.GetData(13, ref existing);
            // Without an inherited item the name is required; this block is only reached with an
            // empty name, so the component warns and returns without output, adding a second
            // warning when Value also still holds -1337.
            if (existing == null && string.IsNullOrEmpty(name))
            {
                if (string.IsNullOrEmpty(name)) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input Parameter Name failed to collect data");
                if (value == -1337) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input Parameter Value failed to collect data");
                if (string.IsNullOrEmpty(name) || value == -1337) return;
            }

            // Example: with an inherited item and Value left unconnected, value becomes
            // existing.Value; with neither, it becomes 0.
            if (existing != null && value == -1337) value = existing.Value;
            if (value == -1337) value = 0;

            double? meshTransparency = -1;
            DA.GetData(14, ref meshTransparency);
            // The -1 default is turned into null so that no transparency override is passed to the
            // item.
            if (meshTransparency.HasValue && meshTransparency == -1)
                meshTransparency = null;

            int childrenGeometriesDepth = DA.Fetch<int>(this, 15);
            List<IGH_GeometricGoo> geometry = new List<IGH_GeometricGoo>();
            DA.GetDataList(16, geometry);

            // Reference IDs are taken only from non-null geometry, while the geometry list itself
            // is stored as received.
            var guids = geometry.Where(g => g is not null).Select(g => g.ReferenceID).ToList();
            #endregion

            #region Instantiate or update item
            // An inherited item is combined through FromAnother with this component's values,
            // keeping its ShowChildren here; otherwise a new item is made and given the geometry
            // and IDs through the initializer.
            var item = existing != null ?
                DashboardItem.FromAnother(
                    existing,
                    name,
                    description,
                    minValue,
                    maxValue,
                    value,
                    existing.ShowChildren,
                    colour,
                    textColor,
                    0,
                    null,
                    geometry,
                    guids,
                    true,
                    meshTransparency
                ) :
                new DashboardItem(
                    name,
                    description,
                    minValue,
                    maxValue,
                    value,
                    true,
                    colour,
                    textColor,
                    0)
                {
                    AssociatedGeometry = geometry,
                    RhinoGuids = guids
                };


            // These assignments run after either branch, so the Show sub input decides
            // ShowChildren even when an item was inherited.
            item.Component = this;
            item.ShowValueInName = showValueInName;
            item.PreviewNestedGeometriesDepth = childrenGeometriesDepth;

            item.Targets = targets;
            item.ShowChildren = showSubTargets;
            item.Units = units;
            item.Digits = digits;
            // Children and Parent are both set, linking the nesting in both directions; a sub item
            // passed here gets this item as its parent.
            item.Children.AddRange(subItems);
            foreach (var a in subItems)
                a.Parent = item;

            DA.SetData(0, item);
            // Stored after being sent to the output, so the export sees the same items the outputs
            // carry.
            allItems.Add(item);
            #endregion

            // A single iteration shows the item's name, formatted value and units on the
            // component; several iterations show only their count.
            if (RunCount <= 1)
            {
                Message = $"{item.Name}: {item.ValueFormatted} {item.Units}";
            }
            else
            {
                Message = $"{RunCount} items";
            }
        }

        /// <summary>
        /// Adds an Export Data entry ahead of the base menu items; the click handler reads allItems
        /// when it is clicked, so it exports the items of the latest solution.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            var exportItem = new ToolStripMenuItem("Export Data...");

            exportItem.Click += (s, ev) =>
            {
                DashboardExport.ExportDashboardItemDialog(allItems);
            };

            exportItem.Image = Icons.Save;


            menu.Items.Add(exportItem);
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// The public Guid is derived from InternalGuid through GetPublicGuid, so changing
        /// InternalGuid changes the component's identity in saved documents.
        /// </summary>
        public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("cc1e7bc6-f2f8-a531-89cc-2235ef20359c");
        protected override Bitmap Icon => Icons.DashboardItem;
        public GH_Dashboard_ConstructItem_ALSO_ALSO_OBSOLETE()
            : base("Dashboard " +
                  "Item",
                  "Dashboard Item",
                  "Constructs a Dashboard Item. Can be nested. Copy the component if you wish another default color",
                  ConfigCorePublic.Subcategories.Dashboard,
                  ColorScheme.User,
                  "")
        {
            PathToExample = @"\\fileserver.example\Shared\Examples\Dashboards";
            PathToGif = @"\\fileserver.example\Shared\Examples\Dashboards\Dashboard3.gif";
        }
        /// <summary>
        /// Hidden exposure keeps the component off the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}

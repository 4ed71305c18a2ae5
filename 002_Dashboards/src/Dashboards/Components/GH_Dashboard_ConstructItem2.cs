/*
 * A hidden, obsolete Grasshopper component that reads sixteen optional inputs and outputs one
 * DashboardItem built from them. SolveInstance fills in a default color and falls back for a
 * missing value. It warns when a sub item or one of its children appears twice. It stops without
 * output when there is neither a name nor an inherited item. When an inherited item is given,
 * DashboardItem.FromAnother builds the result in place of the plain constructor. The sub items are
 * then attached as children, and each of them is re-parented to the new item.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static RENLAVIA.CorePublic.Dashboards.DashboardItem;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_ConstructItem2 : Grasshopper_TemplatePublic
    {
        /// <summary>
        /// Set in AddedToDocument each time the component is placed, and used by SolveInstance when
        /// no color is wired in, so each placed copy can get its own color.
        /// </summary>
        private Color defaultColor;
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public GH_Dashboard_ConstructItem2()
            : base("Dashboard Item", "Dashboard Item", "Constructs a Dashboard Item. Can be nested. Copy the component if you wish another default color", "Dashboards", ColorScheme.Gold, "")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager[pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item, "")]
                .Optional = true;
            pManager[pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item, "")]
                .Optional = true;
            // -1337 is the default for Value, and SolveInstance treats that exact number as "no
            // value given".
            pManager[pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item, -1337)]
                .Optional = true;
            pManager[pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item, 0)]
                .Optional = true;
            pManager[pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item, 100)]
                .Optional = true;
            pManager[pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item, Color.Empty)]
                .Optional = true;
            pManager[pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item)]
                .Optional = true;

            // This input uses the dashboard item parameter type, not a generic one, and
            // SolveInstance reads it into a List of DashboardItem.
            int idx = pManager.AddParameter(new GH_DashboardItemParam(), "_Sub items", "_Sub items", "Sub items, input items here to nest them into the collapsable structure.", GH_ParamAccess.list);
            pManager[idx].Optional = true;

            pManager[pManager.AddBooleanParameter("_Show sub", "_Show sub", "Determines whether to collabse the subtargets by default", GH_ParamAccess.item, true)]
                .Optional = true;
            pManager[pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list)]
                .Optional = true;
            pManager[pManager.AddTextParameter("_units", "_units", "units to show on mouse over etc", GH_ParamAccess.item, "")]
                .Optional = true;
            pManager[pManager.AddIntegerParameter("_decimals", "_decimals", "accuracy in decimals.  type 3 for 0.000, and -4 for 10000", GH_ParamAccess.item, 1)]
                .Optional = true;
            pManager[pManager.AddBooleanParameter("_showValues", "_showValues", "Append \"155m2\" to the name to show values", GH_ParamAccess.item, false)]
                .Optional = true;
            pManager[pManager.AddGenericParameter("_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item)]
                .Optional = true;
            // -1 is the default here, and SolveInstance turns it into null, meaning no
            // transparency override.
            pManager[pManager.AddNumberParameter("_Mesh Transparency", "_Mesh Transparency", "Input [0 - 1] transparency override for the preview mesh.", GH_ParamAccess.item, -1)]
                .Optional = true;

            pManager.AddGeometryParameter("_Associated Geo", "_Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component\nIf you like you can apply vertex alphas to control transparency. Otherwise use the mesh transparency input to override all vertex alphas.\nMeshes with no colorvertices will be shown with edges and meshes with colorvertices will be shown without edges.\n(This might be subject to change in an update)", GH_ParamAccess.list);

            // This loop also makes the geometry input optional, since it was added without the
            // flag; after it, every input is optional.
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
            defaultColor = ColorHelper.GetNextColor();

            base.AddedToDocument(document);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            DA.GetData(0, ref name);
            string description = string.Empty;
            DA.GetData(1, ref description);
            if (string.IsNullOrEmpty(description))
            {
                description = "";
            }
            double value = 0;
            DA.GetData(2, ref value);
            double minimum = 0;
            DA.GetData(3, ref minimum);
            double maximum = 0;
            DA.GetData(4, ref maximum);
            Color color = new Color();
            DA.GetData(5, ref color);
            // Color.Empty, the input's default, has the Name "0", so an unwired or empty color
            // input falls back to defaultColor.
            if (color.Name == "0")
            {
                color = defaultColor;
            }

            // White stays only when the text color input gives no data.
            Color textColor = Color.White;
            DA.GetData(6, ref textColor);
            List<DashboardItem> subTargets = new List<DashboardItem>();
            DA.GetDataList(7, subTargets);

            // One set holds every sub item and every item their GetAll(false) calls return. A
            // second Add of the same instance returns false and records a "parent -> name" path
            // for the warning.
            var seenItems = new HashSet<DashboardItem>();
            var duplicates = new List<string>();
            foreach (var subItem in subTargets)
            {
                if (subItem != null && !seenItems.Add(subItem))
                {
                    duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}");
                }
                if(subItem != null)
                {
                    foreach (var childItem in subItem.GetAll(false))
                    {
                        if (!seenItems.Add(childItem))
                        {
                            duplicates.Add($"{subItem.Parent?.Name} -> {subItem.Name}-> {childItem.Name}");
                        }
                    }
                }
            }
            if(duplicates.Count > 0)
            {
                // Only the first ten duplicate paths are listed, however many were found.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Items:\n- \"{string.Join("\"\n- \"", duplicates.Take(10))}\"\nAlready exists in the table. It seems that you added the same item twice.\nThis can cause trouble in summing numbers and also the mouse-over part of the dashboard.");
            }
            

            // Nulls are removed only after the duplicate check, which skips them.
            subTargets = subTargets.Where(c => c != null).ToList();
            bool showChildren = false;
            // The local false stays only if the input gives nothing; the input's own default is
            // true.
            DA.GetData(8, ref showChildren);
            List<DashboardTarget> targets = new List<DashboardTarget>();
            DA.GetDataList(9, targets);
            string units = string.Empty;
            DA.GetData(10, ref units);
            int digits = 1;
            DA.GetData(11, ref digits);

            bool showValueinName = false;
            DA.GetData(12, ref showValueinName);

            DashboardItem inheritItem = null;
            DA.GetData(13, ref inheritItem);

            // Inside this branch the name is always empty, so the method always returns here
            // without output. It warns about the name, and also about the value if Value still
            // holds -1337.
            if (inheritItem == null && string.IsNullOrEmpty(name)) // incorrect input
            {
                if (string.IsNullOrEmpty(name))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Name failed to collect data");
                }
                if (value == -1337)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Value failed to collect data");
                }

                if (string.IsNullOrEmpty(name) || (value == -1337))
                {
                    return; // Abort solving
                }
            }

            // Value resolves in this order: a wired value, then the inherited item's Value, then
            // 0. For example, if Value is unset and an inherited item has Value 42, the result is
            // 42. If Value is unset, a name is given and there is no inherited item, the result is
            // 0.
            if (inheritItem != null && value == -1337)
            {
                value = inheritItem.Value;
            }

            if (value == -1337)
            {
                value = 0;
            }
            double? meshTransparency = -1;
            DA.GetData(14, ref meshTransparency);
            if (meshTransparency == -1) meshTransparency = null;

            List<IGH_GeometricGoo> associatedGeo = new List<IGH_GeometricGoo>();
            DA.GetDataList(15, associatedGeo);
            // A null geometry entry maps to an empty Guid, so rhinoIds keeps the same count and
            // order as associatedGeo.
            List<Guid> rhinoIds = associatedGeo.Select(g => g?.ReferenceID ?? new Guid()).ToList();

            var item = new DashboardItem(name, description, minimum, maximum, value, true, color, textColor, 0, meshTransparency: meshTransparency, associatedGeometry: associatedGeo)
            {
                Targets = targets,
                ShowChildren = showChildren,
                Units = units,
                Digits = digits,
                RhinoGuids = rhinoIds,
                Component = this,
                ShowValueInName = showValueinName
            };
            // With an inherited item, the item built above is replaced. Component and
            // ShowValueInName are set again on the new object.
            if (inheritItem != null)
            {
                item = DashboardItem.FromAnother(inheritItem, name, description, minimum, maximum, value, showChildren, color, textColor, 0, geometries: associatedGeo, guids: rhinoIds, meshTransparencyOverride: meshTransparency, digits: digits, units: units);
                // Wired targets overrule the inherited ones only when at least one is given;
                // otherwise whatever FromAnother returned is kept.
                if (targets.Count > 0) item.Targets = targets;
                item.Component = this;
                item.ShowValueInName = showValueinName;
            }

            // Each sub item's Parent is overwritten. If the same instance is wired into two
            // components, it keeps the parent of whichever component solved last.
            item.Children.AddRange(subTargets);
            foreach (var sub in subTargets)
            {
                sub.Parent = item;
            }

            DA.SetData(0, item);

            // RunCount counts the SolveInstance calls in this solution. With one call the message
            // shows the item's name, formatted value and units; with more it shows only the count.
            if (RunCount <= 1)
            {
                Message = $"{item.Name}: {item.ValueFormatted} {item.Units}";
            }
            else
            {
                Message = $"{RunCount} items";
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.Icons.DashboardItem;
        public override Guid ComponentGuid => GetPublicGuid(new Guid("CC1E7BC6-F2F8-45A1-891C-2535EF20259C"));
        /// <summary>
        /// Returns the raw id that ComponentGuid passes through GetPublicGuid.
        /// </summary>
        public Guid InternalGuid => new Guid("CC1E7BC6-F2F8-45A1-891C-2535EF20259C");
    }
}

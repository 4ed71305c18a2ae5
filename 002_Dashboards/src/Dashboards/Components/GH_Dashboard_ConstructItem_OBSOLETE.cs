/*
 * A hidden, obsolete Grasshopper component that turns fourteen optional inputs into one
 * DashboardItem. It follows the same steps as GH_Dashboard_ConstructItem2 but has no show-values
 * or mesh transparency inputs. Sub items come in through a generic list, and nothing checks them
 * for duplicates. Input indexes after the decimals input are therefore one lower than in
 * GH_Dashboard_ConstructItem2.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Types;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using Grasshopper.Kernel.Parameters;
using RENLAVIA.CorePublic;
using Rhino.Display;
using Rhino;
using System.Collections.Concurrent;
using static RENLAVIA.CorePublic.Dashboards.DashboardItem;
using System.Windows.Forms;
using Rhino.UI;

namespace RENLAVIA.Dashboards.Components
{
    [Obsolete]
    public class GH_Dashboard_ConstructItem_OBSOLETE : RENLAVIA.CorePublic.Grasshopper_TemplatePublic
    {
        /// <summary>
        /// Assigned in AddedToDocument each time the component is placed, and used when the color
        /// input gives Color.Empty.
        /// </summary>
        private Color defaultColor;
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        public GH_Dashboard_ConstructItem_OBSOLETE()
  : base("Dashboard Item", "Dash-I", "Constructs a dashboard item. Can be nested. Copy the component if you wish another default color", ConfigCorePublic.Subcategories.Dashboard, RENLAVIA.CorePublic.ColorScheme.Gold, "")
        {
            PathToExample = "\\\\fileserver.example\\Sectors\\02-Parametric Design\\_04 IO Development\\04 Grasshopper\\05 Designer\\Dashboards";
            PathToGif = "\\\\fileserver.example\\Sectors\\02-Parametric Design\\_04 IO Development\\04 Grasshopper\\05 Designer\\Dashboards\\Dashboard3.gif";
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager[pManager.AddTextParameter("Name", "Name", "Name, this is the text that will be displayed.", GH_ParamAccess.item, "")].Optional = true;
            pManager[pManager.AddTextParameter("_Description", "Description", "Description, this text will be displayed on mouse over", GH_ParamAccess.item, "")].Optional = true;
            // SolveInstance treats exactly -1337 as "no value given".
            pManager[pManager.AddNumberParameter("Value", "Value", "Value", GH_ParamAccess.item, -1337)].Optional = true;
            pManager[pManager.AddNumberParameter("_MinValue", "_MinValue", "MinValue, default is 0", GH_ParamAccess.item, 0)].Optional = true;
            pManager[pManager.AddNumberParameter("_MaxValue", "_MaxValue", "MaxValue, default is 100", GH_ParamAccess.item, 100)].Optional = true;
            pManager[pManager.AddColourParameter("_Color", "_Color", "Color. Alpha is used.", GH_ParamAccess.item, Color.Empty)].Optional = true;
            pManager[pManager.AddColourParameter("_TextColor", "_TextColor", "TextColor. Alpha is not used.", GH_ParamAccess.item)].Optional = true;
            // This input is generic, yet SolveInstance reads it into a List of DashboardItem and
            // drops nulls.
            pManager[pManager.AddGenericParameter("_Sub items", "_Sub items", "Sub items, input items here to nest them into the collapsable structure.", GH_ParamAccess.list)].Optional = true;
            pManager[pManager.AddBooleanParameter("_Show sub", "_Show sub", "Determines whether to collabse the subtargets by default", GH_ParamAccess.item, true)].Optional = true;
            pManager[pManager.AddGenericParameter("_Targets", "_Targets", "Targets", GH_ParamAccess.list)].Optional = true;
            pManager[pManager.AddTextParameter("_units", "_units", "units to show on mouse over etc", GH_ParamAccess.item, "")].Optional = true;
            pManager[pManager.AddIntegerParameter("_decimals", "_decimals", "accuracy in decimals.  type 3 for 0.000, and -4 for 10000", GH_ParamAccess.item, 1)].Optional = true;
            pManager[pManager.AddGenericParameter("_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item)].Optional = true;
            pManager.AddGeometryParameter("_Associated Geo", "_Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component", GH_ParamAccess.list);
            // This loop makes every input optional, including the geometry input, which was added
            // without the flag.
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
            defaultColor = RENLAVIA.CorePublic.ColorHelper.GetNextColor();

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
            // Color.Empty, the default, has the Name "0", so the per-placement defaultColor is
            // used instead.
            if (color.Name == "0") color = defaultColor;
            Color textColor = Color.White;
            DA.GetData(6, ref textColor);
            List<DashboardItem> subTargets = new List<DashboardItem>();
            DA.GetDataList(7, subTargets);
            // Nulls are dropped here, and repeated sub items pass through with no warning.
            subTargets = subTargets.Where(c => c != null).ToList();
            bool showChildren = false;
            DA.GetData(8, ref showChildren);
            List<DashboardTarget> targets = new List<DashboardTarget>();
            DA.GetDataList(9, targets);
            string units = string.Empty;
            DA.GetData(10, ref units);
            int digits = 1;
            DA.GetData(11, ref digits);

            DashboardItem inheritItem = null;
            // The inherit input is at index 12 because this component has no show-values input.
            DA.GetData(12, ref inheritItem);

            // With no inherited item the name is always empty in this branch, so the method always
            // returns without output, after warning about the name and, if Value is still -1337,
            // about the value.
            if (inheritItem == null && string.IsNullOrEmpty(name)) // incorrect input
            {
                if (string.IsNullOrEmpty(name)) this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Name failed to collect data");
                if (value == -1337) this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input Parameter Value failed to collect data");

                if (string.IsNullOrEmpty(name) || (value == -1337))
                {
                    return; // Abort solving
                }
            }

            // If Value is unset, the inherited item's Value is used; if nothing else supplies a
            // value, it becomes 0.
            if (inheritItem != null && value == -1337)
            {
                value = inheritItem.Value;
            }

            if (value == -1337) value = 0;


            List<IGH_GeometricGoo> associatedGeo = new List<IGH_GeometricGoo>();
            DA.GetDataList(13, associatedGeo);
            // Null geometry is filtered out before ids are taken, so rhinoIds can hold fewer
            // entries than associatedGeo.
            List<Guid> rhinoIds = associatedGeo.Where(g => g != null).Select(g => g.ReferenceID).ToList();

            // AssociatedGeometry is set through the initializer here, and no mesh transparency
            // override is passed.
            var item = new DashboardItem(name, description, minimum, maximum, value, true, color, textColor, 0)
            {
                Targets = targets,
                ShowChildren = showChildren,
                Units = units,
                Digits = digits,
                AssociatedGeometry = associatedGeo,
                RhinoGuids = rhinoIds,
                Component = this
            };
            if (inheritItem != null)
            {
                // The item built above is replaced, and only Component is set again afterwards.
                item = DashboardItem.FromAnother(inheritItem, name, description, minimum, maximum, value, showChildren, color, textColor, 0, geometries: associatedGeo, guids: rhinoIds, digits: digits, units: units);
                // Wired targets replace inherited ones only when at least one is given.
                if (targets.Count > 0) item.Targets = targets;
                item.Component = this;
            }

            // The incoming sub items are attached as children, and their Parent is overwritten to
            // point at the new item.
            item.Children.AddRange(subTargets);
            foreach (var sub in subTargets)
            {
                sub.Parent = item;
            }

            DA.SetData(0, item);

            // With a single solve the message shows name, formatted value and units; otherwise it
            // shows how many items were produced.
            if (RunCount <= 1)
            {
                Message = $"{item.Name}: {item.ValueFormatted} {item.Units}";
            }
            else
            {
                Message = $"{RunCount} items";
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Icons.DashboardItem;
            }
        }
        public override Guid ComponentGuid
        {
            // This literal differs from the one in GH_Dashboard_ConstructItem2, and GetPublicGuid
            // derives the public component id from it.
            get { return GetPublicGuid(new System.Guid("CC1E7BC6-F2F8-45f1-891C-2535EF20659C")); }
        }
        public Guid InternalGuid
        {
            // Returns the same raw id that ComponentGuid passes to GetPublicGuid.
            get { return new System.Guid("CC1E7BC6-F2F8-45f1-891C-2535EF20659C"); }
        }
    }
}

/*
 * Grasshopper component that turns an incoming dashboard item into a DashboardItemPie.
 * SolveInstance passes the inherited item to FromAnother with no overrides, gives the result the
 * inherited item's children, stores the wired sub items as NestedItems and sets this component as
 * the item's Component before outputting it.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_ConstructItemPie : GH_DashboardComponent
	{
		public GH_Dashboard_ConstructItemPie()
			: base("Dashboard Piechart", "Dashboard Piechart", "Constructs a Piechart Dashboard Item.", ConfigCorePublic.Subcategories.Dashboard, ColorScheme.DataInput, "")
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.secondary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new GH_DashboardItemParam(), "_Inherit Item", "_Inherit item", "Use this to input a dashboard item from simulations.\nWe will use default values from the inherited item and overrule with values from this component.", GH_ParamAccess.item);
			pManager.AddGenericParameter("_Sub items", "_Sub items", "Sub items, input items here to nest them. Their children will be ignored.", GH_ParamAccess.list);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			DashboardItem item = null;
			DA.GetData(0, ref item);
			List<DashboardItem> items = new List<DashboardItem>();
			DA.GetDataList(1, items);
			// Every override argument is an empty string, a nullable without a value or null, so
			// this component passes no values of its own.
			var pieItem = DashboardItemPie.FromAnother(item, "", "", new double?(), new double?(), new double?(), new bool?(), new Color?(), new Color?(), new int?(), null, null, null);
			pieItem.Children = item.Children;
			// Sub items go to NestedItems rather than Children, so Children holds only the
			// inherited item's hierarchy.
			pieItem.NestedItems = items;
			pieItem.Component = this;
			DA.SetData(0, pieItem);
		}

		protected override Bitmap Icon => Resources.Icons.DashboardPie;

		public override Guid ComponentGuid => GetPublicGuid(InternalGuid);

		public Guid InternalGuid => new("19a99f43-f054-4632-9adb-ac93b6fff84d");
	}
}

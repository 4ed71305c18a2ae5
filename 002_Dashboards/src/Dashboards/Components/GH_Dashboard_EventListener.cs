/*
 * Adds a pair of right-click entries, "<title>_ON" and "<title>_OFF", to each incoming dashboard
 * item. It outputs a boolean tree that mirrors the input tree. Clicking an entry calls SetTo,
 * which adds the item to or removes it from trueDashboards and re-solves the component. That list
 * persists across solutions, so each output reports whether its item is currently switched on,
 * until "Clear list" empties it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_EventListener : GH_DashboardComponent
    {
        public GH_Dashboard_EventListener()
          : base("Dashboard EventListener", "Dashboard EventListener",
              "Adds a right click menu item to the dashboard item. Will add a toggle of true or false to the dashboard",
              "Dashboards", ColorScheme.GrasshopperComponent)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            pManager.AddParameter(new GH_DashboardItemParam(), "DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.tree);
            pManager.AddTextParameter("Title", "Title", "Title", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Out", "Out", "Out", GH_ParamAccess.item);
        }

        /// <summary>
        /// This holds the items switched on from their menus. Membership uses List.Contains, so it
        /// depends on DashboardItem equality. The list is never cleared during a solve, only by
        /// On_ClearList.
        /// </summary>
        public List<DashboardItem> trueDashboards = new List<DashboardItem>();

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reading the input as a tree keeps branch paths, so each boolean is appended at its
            // item's path.
            GH_Structure<DashboardItem> items = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 0);
            GH_Structure<GH_Boolean> show = new GH_Structure<GH_Boolean>();
            string title = GhDataAccessHelper.Fetch<string>(DA, this, 1);

            for (int i = 0; i < items.Branches.Count; i++)
            {
                GH_Path path = new GH_Path(items.Paths[i]);
                List<DashboardItem> itemBranch = items.Branches[i];
                for (int j = 0; j < itemBranch.Count; j++)
                {
                    DashboardItem item = itemBranch[j];
                    // A null item still produces a null output, which keeps the positions of the
                    // output tree aligned with the input.
                    if (item == null)
                    {
                        show.Append(null, path);
                        continue;
                    }
                    // The menu dictionary is created on first use so that later entries can be
                    // added to it.
                    item.RightClickMenuItems = item.RightClickMenuItems ?? new Dictionary<string, DashboardItem.DashboardEventHandler>();


                    // The key check stops Dictionary.Add from throwing when the same item passes
                    // through again on a later solve. The first handler registered for a key is
                    // kept. If the title is empty or null, the keys become "_ON" and "_OFF".
                    if (!item.RightClickMenuItems.ContainsKey(title + "_ON"))
                        item.RightClickMenuItems.Add(title + "_ON", (sender, e) => SetToTrue(sender, e));

                    if (!item.RightClickMenuItems.ContainsKey(title + "_OFF"))
                        item.RightClickMenuItems.Add(title + "_OFF", (sender, e) => SetToFalse(sender, e));


                    // Output is true only for items currently in trueDashboards. For example,
                    // after "_ON" is clicked on an item, it reads true until "_OFF" is clicked or
                    // the list is cleared.
                    show.Append(new GH_Boolean(trueDashboards.Contains(item)), path);
                }
            }

            DA.SetDataTree(0, show);
        }
        public void SetToTrue(object sender, DashboardItem.DashboardItemEventArgs e)
        {
            SetTo(sender, e, true);
        }

        public void SetToFalse(object sender, DashboardItem.DashboardItemEventArgs e)
        {
            SetTo(sender, e, false);
        }

        /// <summary>
        /// This adds an item only if it is absent and removes it only if it is present, so the list
        /// holds no duplicates. ExpireSolution(true) then re-solves so the output shows the new
        /// state.
        /// </summary>
        private void SetTo(object sender, DashboardItem.DashboardItemEventArgs e, bool value)
        {
            if (value && !trueDashboards.Contains(e.Item))
                trueDashboards.Add(e.Item);
            else if (!value && trueDashboards.Contains(e.Item))
                trueDashboards.Remove(e.Item);

            ExpireSolution(true);
        }

        /// <summary>
        /// The "Clear list" entry is added before the base items, so it appears above them in the
        /// menu.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            ToolStripMenuItem item = new ToolStripMenuItem("Clear list");
            item.Click += On_ClearList;
            menu.Items.Add(item);
            base.AppendAdditionalMenuItems(menu);
        }

        /// <summary>
        /// Emptying the list and re-solving turns every output false.
        /// </summary>
        private void On_ClearList(object sender, EventArgs e)
        {
            trueDashboards.Clear();
            ExpireSolution(true);
        }

        protected override Bitmap Icon => Resources.Icons.dashboard_io;
        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("07D6AFB6-1AA3-453D-9A5B-965BE574F6E6");
    }
}

/*
 * Outputs the ShowChildren state of each incoming dashboard item and re-solves when one of those
 * items is expanded or collapsed. SolveInstance rebuilds dbItems from the current input and
 * subscribes SetTo to each item's OnCollapseExpand event. SetTo expires the solution only when the
 * item's state differs from the one recorded, and at most once per 300 ms per entry. Items no
 * longer in dbItems unsubscribe themselves on their next event.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_ExpandListener : GH_DashboardComponent
    {
        public GH_Dashboard_ExpandListener()
          : base("Dashboard ExpandListener", "Dashboard ExpandListener",
              "Will be refreshed every time the dashboard item is expanded/collapsed.",
              ConfigCorePublic.Subcategories.Dashboard, ColorScheme.GrasshopperComponent)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DashboardItemParam(), "DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Expanded", "Expanded", "Expanded", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This maps each item to the time of its last triggered re-solve and its ShowChildren
        /// value at the last solve.
        /// </summary>
        public Dictionary<DashboardItem, (DateTime, bool)> dbItems = new Dictionary<DashboardItem, (DateTime, bool)>();

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Clearing first drops items that left the input, so SetTo stops reacting to them.
            dbItems.Clear();
            GH_Structure<DashboardItem> items = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 0);
            List<GH_Path> itemPaths = new List<GH_Path>();

            for (int i = 0; i < items.Branches.Count; i++)
            {
                GH_Path path = new GH_Path(items.Paths[i]);
                List<DashboardItem> itemBranch = items.Branches[i];
                for (int j = 0; j < itemBranch.Count; j++)
                {
                    DashboardItem item = itemBranch[j];
                    if (item != null)
                    {
                        // TryAdd skips duplicate items, so a path is recorded only for an item's
                        // first occurrence. This keeps itemPaths in step with the dictionary
                        // entries. The timestamp starts at DateTime.MinValue, so the first change
                        // after a solve is never throttled.
                        if (dbItems.TryAdd(item, (DateTime.MinValue, item.ShowChildren)))
                            itemPaths.Add(path);
                        // Removing the handler before adding it means repeated solves leave one
                        // subscription per item instead of stacking copies.
                        item.OnCollapseExpand -= SetTo;

                        item.OnCollapseExpand += SetTo;
                    }
                }
            }


            GH_Structure<GH_Boolean> show = new GH_Structure<GH_Boolean>();
            int counter = 0;
            // The counter pairs each value with itemPaths by position. This relies on the values
            // coming out in the order they were added.
            foreach ((DateTime, bool) i in dbItems.Values)
            {
                show.Append(new GH_Boolean(i.Item2), itemPaths[counter++]);

            }

            DA.SetDataTree(0, show);
        }

        private void SetTo(object sender, DashboardItem.DashboardItemEventArgs e)
        {
            // An item that is not tracked by the latest solve detaches SetTo from its own event.
            if (!dbItems.ContainsKey(e.Item))
                e.Item.OnCollapseExpand -= SetTo;

            if (dbItems.ContainsKey(e.Item))
            {
                // Events that leave ShowChildren equal to the recorded value are ignored.
                if (dbItems[e.Item].Item2 != e.Item.ShowChildren)
                {
                    // This throttles re-solves per entry. For example, an event 200 ms after the
                    // stored time is skipped, while one 400 ms after it triggers a re-solve.
                    if (Math.Abs((DateTime.Now - dbItems[e.Item].Item1).TotalMilliseconds) > 300)
                    {
                        // Only the timestamp is updated here. The next solve clears the dictionary
                        // and records the item's new ShowChildren.
                        dbItems[e.Item] = (DateTime.Now, dbItems[e.Item].Item2);
                        ExpireSolution(true);
                    }
                }
            }
        }


        protected override Bitmap Icon => Resources.Icons.dashboard_io;
        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("07DAAFB6-1AA3-452D-2A5B-9A5BE574A6E6");
    }
}

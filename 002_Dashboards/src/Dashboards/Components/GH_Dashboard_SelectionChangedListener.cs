/*
 * Re-solves this component when the Rhino selection changes. It can limit this to objects whose
 * IDs appear as referenced associated geometry on the dashboard items in the SubItem pool. The
 * selection handlers are attached while the component sits in a loaded document and detached on
 * removal or unload. SolveInstance rebuilds the GUID set and the filter flag that those handlers
 * read, outputs the selected IDs, and fills each host item's Children with the pool items whose
 * geometry is selected. Both handlers go through ReExpire, which stops expiring once the component
 * is locked.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_SelectionChangedListener : GH_DashboardComponent, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Set by SolveInstance and read by the event handlers: true when pool items were supplied,
        /// so events must match GuidsFromDbItemGeometry; false means every selection change expires
        /// the component.
        /// </summary>
        protected bool filter;
        protected int runs;
        /// <summary>
        /// Union of the referenced geometry IDs over every pool branch, rebuilt on each solve that
        /// passes the branch-count check and compared against the objects in select and deselect
        /// events.
        /// </summary>
        protected HashSet<Guid> GuidsFromDbItemGeometry = new HashSet<Guid>();
        /// <summary>
        /// Current selection intersected with GuidsFromDbItemGeometry as of the last solve; a
        /// deselect-all only expires a filtered component when this is non-empty.
        /// </summary>
        protected HashSet<Guid> SelectedRelevantGuids = new HashSet<Guid>();


        //--------------------------------------------------------------


        public GH_Dashboard_SelectionChangedListener(string name, string nickname, string description) : base(name, nickname, description, ConfigCorePublic.Subcategories.Dashboard) { }
        public GH_Dashboard_SelectionChangedListener()
            : base(
                  "Selection Changed Listener"
                  , "Selection Changed Listener"
                  , "Expires when selection changes in Rhino.\nThis component serves two purposes:\n\n" +
                  "A) Allows expiration every time the selection changes in Rhino.\nThis can be filtered with GUIDS of the objects you wish to filter*.\n\n"
                  + "B) Change the content of a dashboard item. If there's a host dashboardItem,\nthen all of the dashboard items in the pool containing selected GUIDs among their Associated Geometry will be added to the host.\n" +
                  "You can work with data trees to set several hosts and several sub items.In it's current configuration you will need to add dashboard items to the subItem pool\n\n"
                  + "Filter: If there is any items in the subItem pool, then the filter will contain all GUIDS of the Associated Geometry of those subItems.\n" +
                  "This means, that the component will not expire if you select a rhino object whose GUID is not a part of the pool.\nIf there is no filter, the component will expire on any selection change.\n\nAw man it's difficult to explain, but check out the example files...",

                  ConfigCorePublic.Subcategories.Dashboard
            )
        { }
        public override GH_Exposure Exposure => GH_Exposure.quinary;
        /// <summary>
        /// Set true by each solve that finds an active Rhino document and cleared by ReExpire when
        /// locked, so after locking no event expires the component until a solve runs by other
        /// means.
        /// </summary>
        protected bool active = true;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new GH_DashboardItemParam(), "Host DashboardItem", "Host dbItem", "Dashboard item to add child elements to. Existing will be wiped.\nCan be left empty if you don't wish to modify any dashboardItems", GH_ParamAccess.item);
            var param = (pManager[0] as GH_PersistentParam<DashboardItem>);
            param?.SetPersistentData();

            pManager.AddParameter(new GH_DashboardItemParam(), "SubItem pool", "Subitem pool",
                "Items check among for selected rhino objects among their associated geometry\n" +
                "It works like this: Each dashboardItem inputted here can have a list of AssociatedGeometries. The GUIDS of those Associated Geometries will act like a filter.\n" +
                "This will affect the eventHandler and only expire this component if any of your Rhino-Selection changes contains the same GUIDS.\n" +
                "If you leave this empty, then the component will expire on any selection change in Rhino.", 
                GH_ParamAccess.list);

            var param2 = (pManager[1] as GH_PersistentParam<DashboardItem>);
            param2?.SetPersistentData(new List<DashboardItem>() { });

            // Set params to optional
            pManager[0].Optional = true; 
            pManager[1].Optional = true; 

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected Guids", "Guids", "Selected GUIDs in Rhino.", GH_ParamAccess.list);
        }

        public override void AddedToDocument(GH_Document document)
        {
            AddHandlers();
            base.AddedToDocument(document);
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            RemoveHandlers();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Unloading detaches the static Rhino selection handlers and loading reattaches them, so a
        /// closed document's component stops reacting.
        /// </summary>
        public override void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
            if (context == GH_DocumentContext.Unloaded) RemoveHandlers();
            if (context == GH_DocumentContext.Loaded) AddHandlers();
            base.DocumentContextChanged(document, context);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Every time selection changes, we need to re-expire. But do it only once!

            filter = true;
            // Without an active Rhino document the solve stops here: filter stays engaged, no
            // output is set and active is untouched.
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return;
            active = true;
            runs++;

            var hosts = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 0);
            var subs = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 1);


            // Hosts and pool items are paired by branch index, so both trees must have equal
            // branch counts when both are non-empty. For example 2 host branches against 3 pool
            // branches stops here before the GUID set is cleared, so the handlers keep the
            // previous solve's filter.
            if (hosts.Branches.Count > 0 && subs.Branches.Count > 0 &&  hosts.Branches.Count != subs.Branches.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Main and sub items must have matching amount of branches");
                Message = $"Error. {runs} runs";
                return;
            }

            // Search for guids all possible guids in the main and filtering sub dashboardItems
            GuidsFromDbItemGeometry.Clear();
            // Only referenced geometry carries a Rhino object ID that a selection can match, so
            // null items, null geometry and unreferenced geometry are skipped.
            for (int i = 0; i < subs.Branches.Count; i++)
            {
                foreach (var dbItem in subs.Branches[i])
                {
                    if (dbItem == null) continue;

                    foreach (var ag in dbItem.AssociatedGeometry)
                    {
                        if (ag != null && ag.IsReferencedGeometry)
                        {
                            GuidsFromDbItemGeometry.Add(ag.ReferenceID);
                        }
                    }
                }
            }


            // Create info text
            if (hosts.Branches.Count == 0 && subs.Branches.Count == 0)
            {
                Message = $"No Filter | Everything passes.\n{runs} runs";
                filter = false;
            }
            else if (hosts.Branches.Count > 0 && subs.Branches.Count == 0)
            {
                // Hosts without a pool: the host tree is emptied so the Children loops below do
                // nothing and host items keep their current children.
                Message = $"No Filter | Everything passes.\n{runs} runs";
                filter = false;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"You need to input subItems in order for this to make sense.\nIgnoring the mainItem");
                hosts.Clear();
            }
            else
            {
                // Lets report on the Filter subject
                var count = GuidsFromDbItemGeometry.Count;
                
                // Filter is engaged
                Message = $"Guid Filter Active | {count} GUID{(count > 1 ? "s" : "")}.\n{runs} runs";

                // Filter is engaged, but nothing can pass it
                if (count == 0)
                {
                    // With the filter engaged but no IDs, CheckReExpire never finds an overlap and
                    // SelectedRelevantGuids stays empty, so no selection event expires the
                    // component.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "You have subItems added, so a filter is engaged.\nHowever the subItems have no referenced associated geometry, so the component will never expire, as nothing passes the filter.");
                    Message = $"Empty Filter | Nothing passes.\n{runs} runs";
                    // We leave the filter in engaged mode, so it will never expire.
                }
            }

            // Filtered output uses one branch per pool branch path; unfiltered output is a single
            // branch {0}.
            var outGuids = new GH_Structure<GH_String>();


            // We check for guids every time, because might have been freed for some reason.
            if (filter)
            {
                for (int i = 0; i < subs.Branches.Count; i++)
                {
                    var path = subs.Paths[i];
                    // Same rules as the union above but limited to branch i, so each output branch
                    // lists only selected objects belonging to that branch's pool items.
                    var guidsFromDbItem = subs.Branches[i].Where(x => x != null).SelectMany(x => x.AssociatedGeometry).Where(x => x != null && x.IsReferencedGeometry).Select(x=>x.ReferenceID).ToHashSet();
                    var relSelectedGuids = GetRelevantSelectedGuids(guidsFromDbItem);

                    // Set Host dashboardItems.
                    if (hosts.Branches.Count > i)
                    {
                        foreach (var host in hosts.Branches[i])
                        {
                            if (host == null) continue;
                            // Each host in branch i gets the pool items of branch i with at least
                            // one selected referenced geometry; the loop after this one assigns
                            // Children again for every host.
                            host.Children = subs.Branches[i].Where(o => o != null && o.AssociatedGeometry.Any(ag => ag != null && (ag.IsReferencedGeometry) && relSelectedGuids.Contains(ag.ReferenceID))).ToList();
                        }
                    }

                    outGuids.AppendRange(relSelectedGuids.Select(x => new GH_String(x.ToString())), path);
                }
            }
            else
            {
                // We execute a filter anyway - even if no hosts or subItems are present. The goal is to return all selected guids.
                outGuids.AppendRange(doc.Objects.Where(o => o.IsSelected(false) == 2).Select(o => new GH_String(o.Attributes.ObjectId.ToString())), new GH_Path(0));
            }

            // Stored for UpdateDeselect; without a filter the union is empty, so this is empty
            // too.
            SelectedRelevantGuids = GetRelevantSelectedGuids(GuidsFromDbItemGeometry);

            // Do it again since it may have freed one/some/all of the relevant selected guids.
            for (int i = 0; i < hosts.Branches.Count; i++)
            {
                foreach (var host in hosts.Branches[i])
                {
                    if (host == null) continue;
                    // For example pool items A (geometry g1) and B (g2) with only g2 selected give
                    // every host in that branch Children = [B].
                    host.Children = GetItemsWithAssociatedGeometry(subs.Branches[i], SelectedRelevantGuids);
                }
            }

            DA.SetDataTree(0, outGuids);
        }

        /// <summary>
        /// Returns the selected object IDs that also occur in the given set, or null when there is
        /// no active document.
        /// </summary>
        private HashSet<Guid> GetRelevantSelectedGuids(HashSet<Guid> guidsFromDbItemGeometry)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc == null) return null;

            return (new HashSet<Guid>(doc.Objects.Where(o => o.IsSelected(false) == 2).Select(o => o.Attributes.ObjectId)))
                .Intersect(guidsFromDbItemGeometry).ToHashSet();
        }

        /// <summary>
        /// Keeps input order and adds each item at most once, since the break stops at the first
        /// referenced geometry that passes. A null filter admits any item with referenced geometry.
        /// A null list or missing document yields an empty list.
        /// </summary>
        protected virtual List<DashboardItem> GetItemsWithAssociatedGeometry(List<DashboardItem> items, HashSet<Guid> guidFilter = null)
        {
            List<DashboardItem> relevantItems = new List<DashboardItem>();
            var doc = RhinoDoc.ActiveDoc;

            if (doc == null) return relevantItems;
            if (items == null) return relevantItems;

            foreach (DashboardItem item in items)
            {
                if (item == null) continue;
                foreach (var associatedGeometry in item.AssociatedGeometry)
                {
                    if (associatedGeometry == null) continue;
                    if (!associatedGeometry.IsReferencedGeometry) continue;

                    if (guidFilter == null || guidFilter.Contains(associatedGeometry.ReferenceID))
                    {
                        relevantItems.Add(item);
                        break;
                    }
                }
            }
            return relevantItems;
        }

        /// <summary>
        /// Removing before adding keeps each handler attached once even when AddedToDocument and a
        /// Loaded context change both call this. RhinoDoc events are static, so these subscriptions
        /// keep the component referenced until RemoveHandlers runs.
        /// </summary>
        protected void AddHandlers()
        {
            RhinoDoc.SelectObjects -= CheckReExpire;
            RhinoDoc.SelectObjects += CheckReExpire;

            RhinoDoc.DeselectObjects -= CheckReExpire;
            RhinoDoc.DeselectObjects += CheckReExpire;

            RhinoDoc.DeselectAllObjects -= UpdateDeselect;
            RhinoDoc.DeselectAllObjects += UpdateDeselect;
        }

        protected void RemoveHandlers()
        {
            RhinoDoc.SelectObjects -= CheckReExpire;
            RhinoDoc.DeselectObjects -= CheckReExpire;
            RhinoDoc.DeselectAllObjects -= UpdateDeselect;
        }


        /// <summary>
        /// A deselect-all carries no object list, so the decision rests on the last solve: expire
        /// when something relevant was selected then, or when no filter is engaged.
        /// </summary>
        protected virtual void UpdateDeselect(object sender, Rhino.DocObjects.RhinoDeselectAllObjectsEventArgs e)
        {
            // Before reexpiring, make sure that thing we're checking for is selected, else it's kinda pointless.
            // This only really needs to be done when the style of components are no-host styles.
            if (SelectedRelevantGuids.Any())
            {
                ReExpire();
                return;
            }

            // Remember that if the filter is not engaged, we want to expire regardless of associated geometries.
            if (!filter)
            {
                ReExpire();
                return;
            }
        }

        /// <summary>
        /// Serves both select and deselect of individual objects; with a filter it expires only if
        /// an object in the event has an ID in GuidsFromDbItemGeometry, e.g. with the pool holding
        /// {g1, g5}, deselecting g5 expires and deselecting g7 does not.
        /// </summary>
        protected virtual void CheckReExpire(object sender, Rhino.DocObjects.RhinoObjectSelectionEventArgs e)
        {
            if (!filter)
            {
                ReExpire();
                return;
            }

            // If the selected objects are among the saved guids, then we'll re-expire. If not, well who cares.
            else if (e.RhinoObjects.Select(o => o.Id).ToHashSet().Overlaps(GuidsFromDbItemGeometry))
            {
                ReExpire();
            }
        }


        /// <summary>
        /// active is checked before Locked, so the Locked message is written once and later events
        /// return immediately until a solve resets active. ExpireSolution(true) expires the
        /// component and asks the document for a new solution.
        /// </summary>
        protected virtual void ReExpire()
        {
            if (!active) return;

            if (Locked)
            {
                Message = "Locked";
                active = false;
            }

            if (active)
            {
                ExpireSolution(true);
            }
        }

        /// <summary>
        /// Every variable-parameter operation is refused, so the two inputs and the output cannot
        /// be added or removed on the canvas.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
        public bool DestroyParameter(GH_ParameterSide side, int index) => false;
        public void VariableParameterMaintenance() { }


        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // Message shows the reset count only after the next solve.
            ToolStripMenuItem resetCounterItem = new ToolStripMenuItem("Reset Counter");
            resetCounterItem.Click += (s, ev) =>
            {
                runs = 0;
            };
            menu.Items.Add(resetCounterItem);
            base.AppendAdditionalMenuItems(menu);
        }

        protected override System.Drawing.Bitmap Icon => Icons.dashboard_io;
        public override Guid ComponentGuid => new Guid("40108139-9013-4073-ac1a-53f312224e1a");
    }
}

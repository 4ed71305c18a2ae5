/*
 * Lets the user pick which child dashboard item each parent item shows, by hovering over that
 * child's mesh in the viewport. BeforeSolveInstance creates a single MeshMouseOverHelper and hooks
 * On_Movement to it. A normal solve reads both input trees, records each parent with its children,
 * and registers one list of child meshes per parent with the helper. When the helper reports a
 * hit, On_Movement switches state and expires the solution. The next solve then swaps children
 * using the helper's Indices, without reading inputs again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Helpers;
using RENLAVIA.Dashboards.Resources;
using Rhino.UI;

namespace RENLAVIA.Dashboards.Components;

public class GH_Dashboard_ActivateMouseOver : GH_DashboardComponent
{
    /// <summary>
    /// Chooses which SolveInstance path runs next; On_Movement sets RerunningWithIndex, and both
    /// SolveInstance paths set it back to Initiating.
    /// </summary>
    private State state = State.Initiating;

    public MeshMouseOverHelper MouseOverHelper { get; set; }

    /// <summary>
    /// DbItems[i] pairs with DbSubItems[i] and with the i-th branch given to
    /// MouseOverHelper.AddNewBranch, so all three must keep the same order and length.
    /// </summary>
    public List<DashboardItem> DbItems { get; set; } = [];
    public List<List<DashboardItem>> DbSubItems { get; set; } = [];

    public GH_Dashboard_ActivateMouseOver()
        : base("Activate Mouse Over Dashboard", "Activate Mouse Over Dashboard",
            "Use this to select and highlight a child object when mouse overing the _MESH_ of that child object in the viewport." +
            "(other types are ignored)" + "\nYou must hold ctrl+shift while doing so" +
            "NB this main item has to be shown in order for it to work.", "Dashboards"
        )
    {
    }
    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new GH_DashboardItemParam(), "DashboardItem", "DashboardItem", "DashboardItem", GH_ParamAccess.tree);
        pManager.AddParameter(new GH_DashboardItemParam(), "ChildItems", "ChildItems", "ChildItems", GH_ParamAccess.tree);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

    protected override void BeforeSolveInstance()
    {
        // The helper is created on the first solve only and kept afterwards, so its registered
        // branches persist between solves until Clear is called.
        MouseOverHelper ??= new MeshMouseOverHelper(null, true, this);
        MouseOverHelper.Enabled = true;

        // Removing before adding keeps exactly one subscription, however many times this runs.
        MouseOverHelper.MouseEventHandler -= On_Movement;
        MouseOverHelper.MouseEventHandler += On_Movement;

        base.BeforeSolveInstance();
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Fast path after a mouse hit: only the Children lists are changed, and the stored items
        // and helper branches are reused.
        if (state == State.RerunningWithIndex && DbItems != null)
        {
            state = State.Initiating;
            foreach (var (pitem, pi) in DbItems.WithIndex())
            {
                // Every stored child is removed from its parent first; then only the one at the
                // helper's index for parent pi is re-added.
                foreach (var (sitem, si) in DbSubItems[pi].WithIndex())
                {
                    if (pitem.Children.Contains(sitem))
                        pitem.Children.Remove(sitem);
                    // Null children are kept as placeholders, so si lines up with the mesh
                    // positions the helper was given.
                    if (si == MouseOverHelper.Indices[pi])
                        pitem.Children.Add(sitem);
                }
            }
            return;
        }

        MouseOverHelper.Clear();
        DbItems.Clear();
        DbSubItems.Clear();

        var dbItemsTree = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 0);
        if (dbItemsTree == null) return;

        var dbSubItemsTree = GhDataAccessHelper.FetchTree<DashboardItem>(DA, this, 1);
        if (dbSubItemsTree == null) return;

        // Parents are matched to child branches by position. For example, 3 parent items in any
        // tree shape need exactly 3 child branches, and branch 1 holds the children of the second
        // flattened parent.
        if (dbItemsTree.FlattenData().Count != dbSubItemsTree.Branches.Count)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "DashboardItem in top input must match branchcount in second input.");
            return;
        }

        foreach (var (item, i) in dbItemsTree.FlattenData().WithIndex())
        {
            // A null parent ends the loop, so parents after it are not stored or registered.
            if (item == null) return;

            DbItems.Add(item);
            DbSubItems.Add([]);
            List<Rhino.Geometry.Mesh> meshes = [];
            foreach (var subitem in dbSubItemsTree.Branches[i])
            {
                if (subitem == null)
                {
                    // A null mesh and item keep this child's slot, so later children keep their
                    // positions.
                    meshes.Add(null);
                    DbSubItems[^1].Add(null);
                    continue;
                }
                Rhino.Geometry.Mesh mesh = new();
                // All GH_Mesh values in the child's geometry are merged into one mesh; other
                // geometry types add nothing.
                mesh.Append(subitem.AssociatedGeometry.OfType<GH_Mesh>().Select(mm => mm.Value));
                meshes.Add(mesh);
                DbSubItems[^1].Add(subitem);
            }

            MouseOverHelper.AddNewBranch(meshes);
        }

        state = State.Initiating;
    }

    private void On_Movement(object sender, MeshMouseOverHelper.MouseEventArgsWithRay e)
    {
        // While the component is locked, the helper is turned off; BeforeSolveInstance turns it on
        // again on the next solve.
        if (Locked)
        {
            MouseOverHelper.Enabled = false;
            return;
        }

        // A solve is requested only when the helper reports a hit.
        if (MouseOverHelper.GetFirstHitMeshIndex(e.Ray))
        {
            state = State.RerunningWithIndex;
            ExpireSolution(true);
        }
    }

    protected override System.Drawing.Bitmap Icon => RENLAVIA.Dashboards.Resources.Icons.dashboard_io;
    public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);
    public Guid InternalGuid => new("07D6AFB6-1BA3-453D-955B-965BE574F6E6");

    private enum State { Initiating, RerunningWithIndex }
}

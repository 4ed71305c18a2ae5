/*
 * Reports which input mesh the mouse is over, per branch, as a list of indices.
 * BeforeSolveInstance creates the helper once and subscribes On_Movement to its mouse events. A
 * normal solve loads the mesh branches into the helper and outputs its indices. A mouse hit sets
 * state to RerunningWithIndex and expires the solution, so the next solve outputs the updated
 * indices without reloading the meshes, then resets the state.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;
using System;
using Rhino.UI;
using Rhino.Display;
using Rhino.Geometry;
using System.Linq;
using System.Windows.Forms;
using RENLAVIA.CorePublic.Helpers;
using RENLAVIA.CorePublic;

namespace RENLAVIA.Dashboards.Components
{
    public class GH_Dashboard_MouseOverMesh : GH_DashboardComponent
    {
        public MeshMouseOverHelper MouseOverHelper { get; set; }
        /// <summary>
        /// Initializes a new instance of the GH_Dashboard_MouseOverMesh class.
        /// </summary>
        public GH_Dashboard_MouseOverMesh()
          : base("Get MouseOverMesh", "Get MouseOverMesh", "Gets the ID of the mesh you mouse over (when holding ctrl+shift)", "Dashboards", ColorScheme.GrasshopperComponent)
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "Mesh", "Mesh", GH_ParamAccess.tree);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Index", "Index", "Out", GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            // The helper is created once and reused across solves, so its loaded branches and
            // indices persist between solves.
            MouseOverHelper = MouseOverHelper ?? new MeshMouseOverHelper(null, true, this);
            // Enabling the helper on each solve undoes the disable that On_Movement applies while
            // the component is locked.
            MouseOverHelper.Enabled = true;
            // Removing the handler before adding it keeps one subscription no matter how many
            // times the component solves.
            MouseOverHelper.MouseEventHandler -= On_Movement;
            MouseOverHelper.MouseEventHandler += On_Movement;
            base.BeforeSolveInstance();
        }
        /// <summary>
        /// The state controls whether the next solve reloads the meshes or only outputs the indices
        /// found by the last hit.
        /// </summary>
        enum State { Initiating, RerunningWithIndex }
        State state = State.Initiating;

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This branch skips Clear and the reload, which would otherwise discard the hit result
            // that triggered the solve.
            if(state == State.RerunningWithIndex)
            {
                // A negative index becomes a null output. For example, indices [-1, 2] produce
                // [null, 2].
                DA.SetDataList(0, MouseOverHelper.Indices.Select(n => n < 0 ? null : new GH_Number(n)));
                state = State.Initiating;
                return;
            }

            // Clearing before adding branches stops meshes from earlier solves from piling up in
            // the helper.
            MouseOverHelper.Clear();
            GH_Structure<GH_Mesh> meshes = GhDataAccessHelper.FetchTree<GH_Mesh>(DA, this, 0);
            
            // Each input branch becomes one helper branch, in tree order, and each branch yields
            // one output index.
            foreach (List<GH_Mesh> mb in meshes.Branches) 
                MouseOverHelper.AddNewBranch(mb.Select(x => x.Value).ToList());

            DA.SetDataList(0, MouseOverHelper.Indices.Select(n => n < 0 ? null : new GH_Number(n)));
        }

        private void On_Movement(object sender, MeshMouseOverHelper.MouseEventArgsWithRay e)
        {
            // A locked component disables the helper and ignores the event. The helper stays off
            // until the next BeforeSolveInstance enables it again.
            if (Locked)
            {
                MouseOverHelper.Enabled = false;
                return;
            }
            // The state is set before ExpireSolution, so the solve that follows takes the rerun
            // branch. A ray that hits nothing causes no re-solve.
            if (MouseOverHelper.GetFirstHitMeshIndex(e.Ray))
            {
                state = State.RerunningWithIndex;
                ExpireSolution(true);
            }
        }

        protected override System.Drawing.Bitmap Icon => Resources.Icons.dashboard_io;
        public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

        public Guid InternalGuid => new Guid("07D6AFB6-1BA3-451D-255B-935BE57436E6");
    }
}

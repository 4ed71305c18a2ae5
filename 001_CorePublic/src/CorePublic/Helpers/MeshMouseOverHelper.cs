/*
 * Turns Ctrl-held mouse input in Rhino viewports into world-space rays and finds, for each group
 * of meshes, which mesh a ray hits first. Mouse moves and right-button presses with Ctrl down
 * raise MouseEventHandler with the ray, unless the attached Grasshopper component is locked. A
 * subscriber can pass that ray to GetFirstHitMeshIndex. That method rebuilds Indices with one hit
 * index per branch of Meshes and reports whether any index differs from the previous pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using RENLAVIA.CorePublic.Helpers;

namespace RENLAVIA.CorePublic.Helpers
{
    public class MeshMouseOverHelper : MouseCallback
    {
        /// <summary>
        /// Public delegate field rather than an event, so any holder can replace or invoke it; this
        /// helper is passed as the sender.
        /// </summary>
        public EventHandler<MouseEventArgsWithRay> MouseEventHandler;

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        public List<List<Mesh>> Meshes { get; set; }
        public GH_Component Component { get; set; }
        public List<int> Indices { get; set; }

        public MeshMouseOverHelper(IEnumerable<Mesh> meshes = null, bool enabled = true, GH_Component component = null)
        {
            // Starts with one branch holding the given meshes (or none), while Indices starts
            // empty; GetFirstHitMeshIndex treats a branch without a stored index as a previous -1.
            Meshes = new List<List<Mesh>> { meshes?.ToList() ?? new List<Mesh>() };
            Indices = new List<int>();
            // Enabled comes from MouseCallback; setting it to true lets the overrides below
            // receive viewport mouse events.
            Enabled = enabled;
            Component = component;
        }

        public void Clear()
        {
            Meshes.Clear();
            Indices.Clear();
        }

        public void AddMesh(Mesh mesh)
        {
            // Appends to the last branch, so Meshes must hold at least one; Clear leaves none, so
            // call AddNewBranch after it.
            Meshes[^1].Add(mesh);
        }

        public void AddMeshes(IEnumerable<Mesh> meshes)
        {
            Meshes[^1].AddRange(meshes);
        }

        public void AddNewBranch(IEnumerable<Mesh> meshes = null)
        {
            Meshes.Add(new List<Mesh>());
            if (meshes != null)
                Meshes[^1].AddRange(meshes);
            Indices.Add(-1);
        }

        public bool GetFirstHitMeshIndex(Ray3d ray)
        {
            var changed = false;

            // Keep a copy of the last indices and start building fresh list
            var lastIndices = Indices.ToList();
            // Replaced, not cleared, so a caller still holding the old list keeps the previous
            // results.
            Indices = new List<int>(Meshes.Count);

            foreach (var (meshList, branchIndex) in Meshes.WithIndex())
            {
                double minimumDistance = double.MaxValue;
                int meshIndex = -1;
                foreach (var (mesh, index) in meshList.WithIndex())
                {
                    if (mesh == null)
                        continue;

                    var distance = GetDistanceToMeshHit(mesh, ray);
                    // Negative results mean no hit, and the smallest non-negative value wins; on a
                    // tie the earlier mesh keeps the index because the comparison is strict.
                    if (distance >= 0.0 && distance < minimumDistance)
                    {
                        minimumDistance = distance;
                        meshIndex = index;
                    }
                }

                // Example: a branch whose meshes return -1, 5.2 and 3.1 gets index 2; if the
                // previous pass stored 1, or stored nothing (counted as -1), changed becomes true.
                if (meshIndex != (branchIndex < lastIndices.Count ? lastIndices[branchIndex] : -1))
                    changed = true;

                Indices.Add(meshIndex);
            }

            return changed;
        }

        public virtual double GetDistanceToMeshHit(Mesh mesh, Ray3d ray)
        {
            // Rhino returns the ray parameter of the first intersection, or a negative value when
            // the ray misses; override this to change the hit test.
            return Rhino.Geometry.Intersect.Intersection.MeshRay(mesh, ray);
        }

        public Ray3d GetMouseRay(MouseCallbackEventArgs e)
        {
            var line = e.View.ActiveViewport.ClientToWorld(e.ViewportPoint);
            // ClientToWorld gives a line through the clicked pixel; the ray starts at the line's
            // To end and points back toward From.
            return new Ray3d(line.To, line.From - line.To);
        }

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            // Only a Ctrl+right press on an unlocked or absent component is taken over: the
            // handler runs and base.OnMouseDown is skipped, while every other press goes to the
            // base.
            if (e.Button == System.Windows.Forms.MouseButtons.Right && CheckKeys(e) && CheckComponent())
            {
                var ray = GetMouseRay(e);
                MouseEventHandler?.Invoke(this, new MouseEventArgsWithRay(ray, MouseEventArgsWithRay.EventType.MouseDown));
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            if (CheckKeys(e) && CheckComponent())
            {
                var ray = GetMouseRay(e);
                MouseEventHandler?.Invoke(this, new MouseEventArgsWithRay(ray, MouseEventArgsWithRay.EventType.MouseMove));
            }

            // Unlike the mouse-down path, the base handler always runs here, even after the event
            // has been raised.
            base.OnMouseMove(e);
        }

        public virtual bool CheckComponent()
        {
            // With no component attached, events are always allowed.
            return Component == null || !Component.Locked;
        }

        public virtual bool CheckKeys(MouseCallbackEventArgs e)
        {
            // Only Ctrl is checked, so holding Shift or Alt as well does not block the event.
            return e.CtrlKeyDown;
        }

        public class MouseEventArgsWithRay : EventArgs
        {
            public enum EventType
            {
                MouseDown,
                MouseMove
            }

            public Ray3d Ray { get; set; }
            public EventType Event { get; set; }

            public MouseEventArgsWithRay(Ray3d ray, EventType @event)
            {
                Ray = ray;
                Event = @event;
            }
        }
    }
}

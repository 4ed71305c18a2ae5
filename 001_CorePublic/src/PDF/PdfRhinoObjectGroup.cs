/*
 * Groups PdfRhinoObjects into one object. Baking and bounding-box requests are passed on to every
 * member. The group can be enumerated over the objects it holds, and Phase records a preview
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using System.Collections;
using RENLAVIA.Core.Pdf;

namespace RENLAVIA.Pdf
{
    public class PdfRhinoObjectGroup : PdfRhinoObject, IEnumerable<PdfRhinoObject>
    {
        /// <summary>
        /// Set only by the constructor that takes objects; every other instance keeps an empty
        /// list.
        /// </summary>
        private readonly IEnumerable<PdfRhinoObject> objects = new List<PdfRhinoObject>();

        public enum Phases
        {
            Sleeping,
            PreviewInProgress,
            PreviewComplete
        }
        public Phases Phase { get; set; } = Phases.Sleeping;
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Each member bakes into the same layer and appends its ids to the shared list, in
        /// enumeration order.
        /// </summary>
        public override void BakeObject(RhinoDoc doc, int layerIndex, List<Guid> ids)
        {
            foreach (var obj in objects)
                obj.BakeObject(doc, layerIndex, ids);
        }

        public override void BakeObject(RhinoDoc doc, string layerName, List<Guid> ids)
        {
            foreach (var obj in objects)
                obj.BakeObject(doc, layerName, ids);
        }

        public override BoundingBox GetBoundingBox()
        {
            // Starts from the first member's box and unions each later one. With no members the
            // result is BoundingBox.Empty.
            BoundingBox? bb    = null;
            foreach (var obj in objects)
            {
                if (bb == null)
                    bb = obj.GetBoundingBox();
                else
                    bb = BoundingBox.Union(bb.Value, obj.GetBoundingBox());
            }
            return bb ?? BoundingBox.Empty;
        }

        public IEnumerator<PdfRhinoObject> GetEnumerator()
        {
            foreach (var obj in objects)
                yield return obj;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var obj in objects)
                yield return obj;
        }

        /// <summary>
        /// Gives an empty group in the Sleeping phase, the same as the parameterless constructor.
        /// </summary>
        public static PdfRhinoObjectGroup CreateLazy()
        {
            return new () { Phase = Phases.Sleeping };
        }
        public PdfRhinoObjectGroup() { }
        public PdfRhinoObjectGroup(IEnumerable<PdfRhinoObject> objects) 
        {
            // Stores the given sequence as is, so each bake, box or enumeration pass iterates it
            // again.
            Phase = Phases.PreviewComplete;
            this.objects = objects;
        }
    }
}

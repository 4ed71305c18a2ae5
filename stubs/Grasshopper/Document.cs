// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the document that holds the
// objects, solves the expired ones in wire order, keeps the undo records and reads/writes its archive.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_PreviewMode
    {
        Disabled, Wireframe, Shaded
    }

    public class GH_DocUndoEventArgs : EventArgs
    {
    }

    public class GH_Document : GH_ISerializable
    {
        private readonly List<IGH_DocumentObject> m_objects = new List<IGH_DocumentObject>();
        private bool m_enabled = true;
        private bool m_solving;
        private bool m_pending;

        public GH_Document()
        {
            UndoServer = new GH_UndoServer(this);
            UndoUtil = new GH_UndoUtil(this);
        }

        public IList<IGH_DocumentObject> Objects => m_objects.AsReadOnly();
        public GH_PreviewMode PreviewMode { get; set; } = GH_PreviewMode.Shaded;
        public GH_UndoServer UndoServer { get; }
        public GH_UndoUtil UndoUtil { get; }

        public event EventHandler<GH_DocUndoEventArgs> UndoStateChanged;

        internal void OnUndoStateChanged() => UndoStateChanged?.Invoke(this, new GH_DocUndoEventArgs());

        /// <summary>A disabled document does not solve; objects hear Lock, and Unlock when it is enabled again.</summary>
        public bool Enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    SetContext(value ? GH_DocumentContext.Unlock : GH_DocumentContext.Lock);
                }
            }
        }

        internal void SetContext(GH_DocumentContext context)
        {
            foreach (var obj in m_objects.ToList())
            {
                obj.DocumentContextChanged(this, context);
            }
        }

        /// <summary>
        /// Raises no event when an object is added, whereas Grasshopper's document reports each
        /// addition through its ObjectsAdded event.
        /// </summary>
        public bool AddObject(IGH_DocumentObject obj, bool update)
        {
            if (obj == null || m_objects.Contains(obj))
            {
                return false;
            }
            m_objects.Add(obj);
            ((GH_DocumentObject)obj).m_document = this;
            obj.AddedToDocument(this);
            obj.ExpireSolution(false);
            if (update)
            {
                NewSolution(false);
            }
            return true;
        }

        /// <summary>Solves every expired object, its sources first; a request made meanwhile runs right after.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (expireAllObjects)
            {
                foreach (var obj in m_objects.ToList())
                {
                    obj.ExpireSolution(false);
                }
            }
            if (m_solving)
            {
                m_pending = true;
                return;
            }
            if (!m_enabled)
            {
                return;
            }
            m_solving = true;
            try
            {
                for (int round = 0; round == 0 || m_pending && round < 100; round++)
                {
                    m_pending = false;
                    var done = new HashSet<IGH_DocumentObject>();
                    foreach (var obj in m_objects.ToList())
                    {
                        Solve(obj, done);
                    }
                }
            }
            finally
            {
                m_solving = false;
            }
            Instances.Repaint(this, true);
        }

        private static void Solve(IGH_DocumentObject obj, HashSet<IGH_DocumentObject> done)
        {
            if (obj is GH_ActiveObject active && active.m_expired && done.Add(obj))
            {
                foreach (var source in active.Upstream().ToList())
                {
                    Solve(source, done);
                }
                active.Solve();
            }
        }

        private static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj) =>
            obj is IGH_Component component ? component.Params.Input.Concat(component.Params.Output)
            : obj is IGH_Param param ? new[] { param } : Enumerable.Empty<IGH_Param>();

        /// <summary>Writes each object (its type id and its own archive) and, through the parameters, the wires.</summary>
        public bool Write(GH_IWriter writer)
        {
            for (int i = 0; i < m_objects.Count; i++)
            {
                var chunk = writer.CreateChunk("Object", i);
                chunk.SetGuid("GUID", m_objects[i].ComponentGuid);
                chunk.SetString("Name", m_objects[i].Name);
                m_objects[i].Write(chunk.CreateChunk("Container"));
            }
            return true;
        }

        /// <summary>Re-creates the objects through the component server, reads them, wires and adds them.</summary>
        public bool Read(GH_IReader reader)
        {
            var objects = new List<IGH_DocumentObject>();
            bool complete = true;
            for (int i = 0; reader.FindChunk("Object", i) is GH_IReader chunk; i++)
            {
                var obj = Instances.ComponentServer.EmitObject(chunk.GetGuid("GUID"));
                complete &= obj != null && obj.Read(chunk.FindChunk("Container"));
                if (obj != null)
                {
                    objects.Add(obj);
                }
            }
            var byId = objects.SelectMany(ParamsOf).ToDictionary(p => p.InstanceGuid);
            foreach (var param in byId.Values)
            {
                foreach (var id in ((IGH_ParamData)param).SavedSources)
                {
                    if (byId.TryGetValue(id, out var source))
                    {
                        param.AddSource(source);
                    }
                }
            }
            foreach (var obj in objects)
            {
                AddObject(obj, false);
            }
            return complete;
        }
    }
}

namespace Grasshopper.Kernel.Undo
{
    /// <summary>One step of an undo record: it saves what it needs when made and restores it on Undo.</summary>
    public abstract class GH_UndoAction
    {
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);

        internal void Undo(GH_Document doc) => Internal_Undo(doc);
        internal void Redo(GH_Document doc) => Internal_Redo(doc);
    }

    public class GH_UndoRecord
    {
        private readonly List<GH_UndoAction> m_actions = new List<GH_UndoAction>();

        public string Name { get; set; }

        public void AddAction(GH_UndoAction action) => m_actions.Add(action);

        internal void Undo(GH_Document doc)
        {
            for (int i = m_actions.Count - 1; i >= 0; i--)
            {
                m_actions[i].Undo(doc);
            }
        }

        internal void Redo(GH_Document doc) => m_actions.ForEach(a => a.Redo(doc));
    }

    public class GH_UndoServer
    {
        private readonly GH_Document m_doc;
        private readonly Stack<GH_UndoRecord> m_undo = new Stack<GH_UndoRecord>();
        private readonly Stack<GH_UndoRecord> m_redo = new Stack<GH_UndoRecord>();

        internal GH_UndoServer(GH_Document doc)
        {
            m_doc = doc;
        }

        public int UndoCount => m_undo.Count;

        internal void Push(GH_UndoRecord record)
        {
            m_undo.Push(record);
            m_redo.Clear();
            m_doc.OnUndoStateChanged();
        }

        public void Undo()
        {
            if (m_undo.Count > 0)
            {
                var record = m_undo.Pop();
                record.Undo(m_doc);
                m_redo.Push(record);
                m_doc.OnUndoStateChanged();
            }
        }

        public void Redo()
        {
            if (m_redo.Count > 0)
            {
                var record = m_redo.Pop();
                record.Redo(m_doc);
                m_undo.Push(record);
                m_doc.OnUndoStateChanged();
            }
        }
    }

    public class GH_UndoUtil
    {
        private readonly GH_Document m_doc;

        internal GH_UndoUtil(GH_Document doc)
        {
            m_doc = doc;
        }

        public void RecordEvent(GH_UndoRecord record) => m_doc.UndoServer.Push(record);
    }
}

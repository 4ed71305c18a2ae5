// Stand-in for RhinoCommon (Rhino, a CAD host not served by any registry): the document (created on first
// use, model units metres) with its object, group, layer, render material and view tables, undo records
// and selection events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public enum UnitSystem
    {
        Millimeters = 2,
        Centimeters = 3,
        Meters = 4,
        Inches = 8,
        Feet = 9
    }

    public static class RhinoMath
    {
        // The factor that turns a length in one unit system into the other.
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);

        /// <summary>
        /// Any unit system other than these four counts as one metre. UnitScale(Millimeters,
        /// Meters) gives 0.001 / 1 = 0.001, but an unlisted unit scales as if it were metres.
        /// RhinoCommon gives each unit system its own size.
        /// </summary>
        private static double Metres(UnitSystem u) => u == UnitSystem.Millimeters ? 0.001 : u == UnitSystem.Centimeters ? 0.01
            : u == UnitSystem.Inches ? 0.0254 : u == UnitSystem.Feet ? 0.3048 : 1;
    }

    public class RhinoDoc
    {
        private static RhinoDoc active;
        private uint undoSerial, openUndo;

        private RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Layers = new LayerTable();
            Views = new ViewTable(this);
        }

        /// <summary>
        /// Never null in this stub, since a document is made on first read. In Rhino, ActiveDoc can
        /// be null when no document is open.
        /// </summary>
        public static RhinoDoc ActiveDoc => active ?? (active = new RhinoDoc());

        public ObjectTable Objects { get; }
        public GroupTable Groups { get; } = new GroupTable();
        public LayerTable Layers { get; }
        public Render.RenderMaterialTable RenderMaterials { get; } = new Render.RenderMaterialTable();
        public ViewTable Views { get; }
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Meters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;
        public static event EventHandler<RhinoObjectSelectionEventArgs> DeselectObjects;
        public static event EventHandler<RhinoDeselectAllObjectsEventArgs> DeselectAllObjects;

        internal static void RaiseSelection(bool selected, RhinoObject[] objects) =>
            (selected ? SelectObjects : DeselectObjects)?.Invoke(ActiveDoc, new RhinoObjectSelectionEventArgs(objects));

        internal static void RaiseDeselectAll(int count) => DeselectAllObjects?.Invoke(ActiveDoc, new RhinoDeselectAllObjectsEventArgs(count));

        // One record is open at a time; it closes with its own serial number.
        public uint BeginUndoRecord(string description)
        {
            openUndo = ++undoSerial;
            return openUndo;
        }

        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (undoRecordSerialNumber == 0 || undoRecordSerialNumber != openUndo)
                return false;
            openUndo = 0;
            return true;
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc doc;
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        // The document keeps its own copies of the geometry and the attributes.
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes = null)
        {
            if (geometry == null)
                return Guid.Empty;
            var attr = attributes?.Duplicate() ?? new ObjectAttributes();
            attr.ObjectId = Guid.NewGuid();
            var copy = geometry.Duplicate();
            objects.Add(copy is TextEntity text ? new TextObject(doc, text, attr) : new RhinoObject(doc, copy, attr));
            return attr.ObjectId;
        }

        public Guid AddText(TextEntity text, ObjectAttributes attributes) => Add(text, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes) => Add(dot, attributes);

        public RhinoObject Find(Guid id) => objects.FirstOrDefault(o => o.Id == id);
        public RhinoObject FindId(Guid id) => Find(id);

        // Deselects everything; raises RhinoDoc.DeselectAllObjects when something was selected.
        public int UnselectAll()
        {
            var selected = objects.Where(o => o.IsSelected(false) != 0).ToList();
            foreach (var o in selected)
                o.Select(false);
            if (selected.Count > 0)
                RhinoDoc.RaiseDeselectAll(selected.Count);
            return selected.Count;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GroupTable
    {
        private readonly List<(string name, List<Guid> members)> groups = new List<(string, List<Guid>)>();

        public int Add() => Add(null, Enumerable.Empty<Guid>());

        public int Add(string groupName, IEnumerable<Guid> objectIds)
        {
            groups.Add((groupName, objectIds.ToList()));
            return groups.Count - 1;
        }

        public bool AddToGroup(int groupIndex, Guid objectId)
        {
            if (groupIndex < 0 || groupIndex >= groups.Count)
                return false;
            groups[groupIndex].members.Add(objectId);
            return true;
        }

        public bool ChangeGroupName(int groupIndex, string newName)
        {
            if (groupIndex < 0 || groupIndex >= groups.Count)
                return false;
            groups[groupIndex] = (newName, groups[groupIndex].members);
            return true;
        }
    }

    public class LayerTable
    {
        internal readonly List<Layer> Items = new List<Layer>();

        internal LayerTable()
        {
            Add(new Layer { Name = "Default" });
        }

        internal int Count => Items.Count;
        public Layer this[int index] => Items[index];

        // Adds a layer under its parent; -1 for an empty name or a name its siblings already use.
        public int Add(Layer layer)
        {
            if (string.IsNullOrEmpty(layer.Name) || Items.Any(l => l.ParentLayerId == layer.ParentLayerId && l.Name == layer.Name))
                return -1;
            layer.Table = this;
            layer.Id = Guid.NewGuid();
            layer.Index = Items.Count;
            Items.Add(layer);
            return layer.Index;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue) =>
            Items.FirstOrDefault(l => l.FullPath == layerPath)?.Index ?? notFoundReturnValue;
    }

    public class ViewTable
    {
        private readonly RhinoDoc doc;
        private Display.RhinoView view;

        internal ViewTable(RhinoDoc doc)
        {
            this.doc = doc;
        }

        // The one view, with its window, made on first use.
        public Display.RhinoView ActiveView => view ?? (view = new Display.RhinoView(doc));

        // Redraws the views that exist (none is made for this).
        public void Redraw() => view?.Redraw();
    }
}

namespace Rhino.Render
{
    public class RenderMaterialTable
    {
        private readonly System.Collections.Generic.List<RenderMaterial> materials = new System.Collections.Generic.List<RenderMaterial>();

        public bool Add(RenderMaterial material)
        {
            materials.Add(material);
            return true;
        }
    }
}

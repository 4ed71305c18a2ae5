// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the document objects that
// components and parameters are built on: descriptions, expiry, runtime messages, menus and their archive.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure
    {
        hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, quinary = 32, senary = 64, septenary = 128, obscure = 65536
    }

    /// <summary>
    /// This stub has no Remark level, which Grasshopper's enum has, so remarks cannot be raised
    /// against it.
    /// </summary>
    public enum GH_RuntimeMessageLevel
    {
        Blank, Warning, Error
    }

    public enum GH_DocumentContext
    {
        Loaded, Unloaded, Lock, Unlock
    }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription()
        {
        }

        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; internal set; } = Guid.NewGuid();
        public bool MutableNickName { get; set; } = true;

        public void CopyFrom(IGH_InstanceDescription other)
        {
            Name = other.Name;
            NickName = other.NickName;
            Description = other.Description;
            Category = other.Category;
            SubCategory = other.SubCategory;
        }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription, GH_ISerializable
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        IGH_Attributes Attributes { get; set; }
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        void AddedToDocument(GH_Document document);
        void DocumentContextChanged(GH_Document document, GH_DocumentContext context);
        bool AppendMenuItems(ToolStripDropDown menu);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject()
        {
        }

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        internal Bitmap IconInternal => Icon;

        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null)
                {
                    CreateAttributes();
                }
                return m_attributes;
            }
            set => m_attributes = value;
        }

        public virtual void CreateAttributes()
        {
            m_attributes = new GH_Attributes<IGH_DocumentObject>(this);
        }

        public virtual GH_Document OnPingDocument() => m_document;

        public virtual void ExpireSolution(bool recompute)
        {
            if (recompute)
            {
                OnPingDocument()?.NewSolution(false);
            }
        }

        /// <summary>Repaints the canvas showing this object's document and, when asked, the Rhino views.</summary>
        public void OnDisplayExpired(bool redraw) => Instances.Repaint(OnPingDocument(), redraw);

        public virtual void AddedToDocument(GH_Document document)
        {
        }

        public virtual void RemovedFromDocument(GH_Document document)
        {
        }

        public virtual void DocumentContextChanged(GH_Document document, GH_DocumentContext context)
        {
        }

        /// <summary>Fills a context menu: the host's Preview/Enabled/Bake entries, then the object's own.</summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            // Grasshopper's menu also holds the object's name field and a help entry; this stub
            // adds only the Preview, Enabled and Bake items before the object's own items.
            if (this is IGH_PreviewObject preview && preview.IsPreviewCapable)
            {
                Menu_AppendItem(menu, "Preview", (s, e) =>
                {
                    preview.Hidden = !preview.Hidden;
                    OnDisplayExpired(true);
                }).Checked = !preview.Hidden;
            }
            if (this is IGH_ActiveObject active)
            {
                Menu_AppendItem(menu, "Enabled", (s, e) =>
                {
                    active.Locked = !active.Locked;
                    ExpireSolution(true);
                }).Checked = !active.Locked;
            }
            if (this is IGH_BakeAwareObject bake && bake.IsBakeCapable)
            {
                Menu_AppendItem(menu, "Bake...", (s, e) => bake.BakeGeometry(Rhino.RhinoDoc.ActiveDoc, new List<Guid>()));
            }
            Menu_AppendSeparator(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled = true)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled };
            menu.Items.Add(item);
            return item;
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        // The instance id comes first: readers that sniff a chunk's first item for a value find none here.
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            writer.SetString("Description", Description);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            InstanceGuid = reader.GetGuid("InstanceGuid");
            Name = reader.GetString("Name");
            NickName = reader.GetString("NickName");
            Description = reader.GetString("Description");
            return true;
        }
    }

    /// <summary>An object that takes part in solutions: it expires, solves and collects runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();
        private bool m_locked;
        internal bool m_expired = true;
        internal GH_Component m_owner;

        protected GH_ActiveObject()
        {
        }

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        public bool Locked
        {
            get => m_locked;
            set
            {
                if (m_locked != value)
                {
                    m_locked = value;
                    ExpireSolution(false);
                }
            }
        }

        public GH_RuntimeMessageLevel RuntimeMessageLevel =>
            m_messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : m_messages.Max(m => m.Key);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (m_owner != null)
            {
                m_owner.AddRuntimeMessage(level, text);
                return;
            }
            m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            m_messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

        public virtual void ClearData()
        {
            m_messages.Clear();
        }

        public override void ExpireSolution(bool recompute)
        {
            if (!m_expired)
            {
                m_expired = true;
                ClearData();
                foreach (var obj in Downstream().ToList())
                {
                    obj.ExpireSolution(false);
                }
            }
            base.ExpireSolution(recompute);
        }

        /// <summary>The top-level objects whose data comes from this one, and those this one draws from.</summary>
        internal abstract IEnumerable<IGH_DocumentObject> Downstream();
        internal abstract IEnumerable<IGH_DocumentObject> Upstream();

        /// <summary>Computes this object's data (its sources are solved first by the document).</summary>
        internal abstract void Solve();

        public override GH_Document OnPingDocument() => m_owner?.OnPingDocument() ?? base.OnPingDocument();

        internal static IGH_DocumentObject Top(IGH_Param param) => (IGH_DocumentObject)(param as GH_ActiveObject)?.m_owner ?? param;

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Locked", Locked);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_locked = reader.GetBoolean("Locked");
            return base.Read(reader);
        }
    }
}

// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): parameters, their wires,
// the data they collect (converted to their own goo) and the data users store in them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item, list, tree
    }

    public enum GH_DataMapping
    {
        /// <summary>
        /// Only None and Flatten exist in this stub. Grasshopper's GH_DataMapping also has Graft,
        /// so a grafting parameter cannot be set up or stored here.
        /// </summary>
        None, Flatten
    }

    public enum GH_GetterResult
    {
        success, cancel
    }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_DataMapping DataMapping { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        IGH_Structure VolatileData { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
    }

    /// <summary>What the host does with any parameter, whatever its goo.</summary>
    internal interface IGH_ParamData
    {
        List<IGH_Param> RecipientList { get; }
        List<Guid> SavedSources { get; }
        void Collect();
        bool Append(object data, GH_Path path);
    }

    public abstract partial class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();
        private readonly List<IGH_Param> m_recipients = new List<IGH_Param>();
        private readonly List<Guid> m_savedSources = new List<Guid>();

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public GH_DataMapping DataMapping { get; set; }
        public IList<IGH_Param> Sources => m_sources.AsReadOnly();
        public IList<IGH_Param> Recipients => m_recipients.AsReadOnly();
        public int SourceCount => m_sources.Count;
        public IGH_Structure VolatileData => m_data;
        List<IGH_Param> IGH_ParamData.RecipientList => m_recipients;
        List<Guid> IGH_ParamData.SavedSources => m_savedSources;

        /// <summary>Data stored in the parameter itself, used when nothing is wired in.</summary>
        internal virtual GH_Structure<T> LocalData => null;

        /// <summary>The name users see for this parameter's kind of data ("Number", "Text"...).</summary>
        internal string TypeLabel => typeof(T).IsInterface ? "Value" : typeof(T).Name.Replace("GH_", "");

        public void AddSource(IGH_Param source)
        {
            if (source == this || m_sources.Contains(source))
            {
                return;
            }
            m_sources.Add(source);
            ((IGH_ParamData)source).RecipientList.Add(this);
            ExpireSolution(false);
        }

        public void RemoveSource(IGH_Param source)
        {
            if (m_sources.Remove(source))
            {
                ((IGH_ParamData)source).RecipientList.Remove(this);
                ExpireSolution(false);
            }
        }

        public void RemoveAllSources()
        {
            foreach (var source in m_sources.ToList())
            {
                RemoveSource(source);
            }
        }

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            var branch = m_data.EnsurePath(path);
            while (branch.Count <= index)
            {
                branch.Add(null);
            }
            branch[index] = Convert(data, out T goo) ? goo : null;
        }

        /// <summary>Lets a parameter turn foreign data into its own type before the standard conversions.</summary>
        protected virtual T PreferredCast(object data) => null;

        internal bool Convert(object data, out T goo)
        {
            goo = data == null ? null : data as T ?? PreferredCast(data) ?? GH_Convert.ToGooOf(data, typeof(T)) as T;
            if (data != null && goo == null)
            {
                var from = (data as IGH_Goo)?.TypeName ?? data.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {from} to {TypeLabel}");
                return false;
            }
            return true;
        }

        bool IGH_ParamData.Append(object data, GH_Path path)
        {
            if (!Convert(data, out T goo))
            {
                return false;
            }
            m_data.Append(goo, path);
            return true;
        }

        /// <summary>Gathers the data of all sources (or the local data), converted to T, then maps it.</summary>
        void IGH_ParamData.Collect()
        {
            var data = new GH_Structure<T>();
            if (m_sources.Count > 0)
            {
                foreach (var source in m_sources)
                {
                    foreach (var path in source.VolatileData.Paths)
                    {
                        foreach (var item in source.VolatileData.get_Branch(path))
                        {
                            if (Convert(item, out T goo))
                            {
                                data.Append(goo, path);
                            }
                        }
                    }
                }
            }
            else if (LocalData != null)
            {
                for (int i = 0; i < LocalData.PathCount; i++)
                {
                    data.AppendRange(LocalData.Branches[i], LocalData.Paths[i]);
                }
            }
            if (DataMapping == GH_DataMapping.Flatten)
            {
                var flat = new GH_Structure<T>();
                flat.AppendRange(data, new GH_Path(0));
                data = flat;
            }
            m_data = data;
        }

        public override void ClearData()
        {
            base.ClearData();
            m_data = new GH_Structure<T>();
        }

        // A parameter inside a component expires, and is solved, with its component.
        public override void ExpireSolution(bool recompute)
        {
            if (m_owner != null)
            {
                m_owner.ExpireSolution(recompute);
                return;
            }
            base.ExpireSolution(recompute);
        }

        internal override IEnumerable<IGH_DocumentObject> Downstream() => m_recipients.Select(Top);

        internal override IEnumerable<IGH_DocumentObject> Upstream() => m_sources.Select(Top);

        internal override void Solve()
        {
            ClearData();
            if (!Locked)
            {
                ((IGH_ParamData)this).Collect();
            }
            m_expired = false;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Optional", Optional);
            writer.SetInt32("Access", (int)Access);
            writer.SetInt32("Mapping", (int)DataMapping);
            writer.SetInt32("SourceCount", m_sources.Count);
            for (int i = 0; i < m_sources.Count; i++)
            {
                writer.SetGuid("Source" + i, m_sources[i].InstanceGuid);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            Optional = reader.GetBoolean("Optional");
            Access = (GH_ParamAccess)reader.GetInt32("Access");
            DataMapping = (GH_DataMapping)reader.GetInt32("Mapping");
            m_savedSources.Clear();
            for (int i = 0; i < reader.GetInt32("SourceCount"); i++)
            {
                m_savedSources.Add(reader.GetGuid("Source" + i));
            }
            return base.Read(reader);
        }
    }

    /// <summary>A parameter that can also hold data of its own, set in code, through its menu or internalised.</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory, GH_ParamAccess.item)
        {
        }

        public GH_Structure<T> PersistentData => m_persistent;
        internal override GH_Structure<T> LocalData => m_persistent;

        public void SetPersistentData(params object[] values)
        {
            var data = new List<T>();
            foreach (var value in values)
            {
                if (Convert(value, out T goo))
                {
                    data.Add(goo);
                }
            }
            SetPersistentData(data);
        }

        public void SetPersistentData(IEnumerable<T> values)
        {
            m_persistent = new GH_Structure<T>();
            if (values.Any()) // no values: an empty parameter, not an empty branch
                m_persistent.AppendRange(values, new GH_Path(0));
            ExpireSolution(false);
        }

        /// <summary>
        /// In this stub both prompts are virtual and return cancel. Since none of the parameters
        /// below overrides them, their "Set one" and "Set multiple" menu items change nothing. In
        /// Grasshopper these prompts are abstract, and each built-in parameter opens its own input
        /// prompt.
        /// </summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;

        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, $"Set one {TypeLabel}", (s, e) =>
            {
                T value = null;
                if (Prompt_Singular(ref value) == GH_GetterResult.success)
                {
                    SetPersistentData(value);
                    ExpireSolution(true);
                }
            }, SourceCount == 0);
            Menu_AppendItem(menu, $"Set multiple {TypeLabel}s", (s, e) =>
            {
                var values = new List<T>();
                if (Prompt_Plural(ref values) == GH_GetterResult.success)
                {
                    SetPersistentData(values);
                    ExpireSolution(true);
                }
            }, SourceCount == 0);
            Menu_AppendItem(menu, "Clear values", (s, e) =>
            {
                SetPersistentData();
                ExpireSolution(true);
            }, m_persistent.DataCount > 0);
            Menu_AppendItem(menu, "Internalise data", (s, e) =>
            {
                var data = new GH_Structure<T>();
                for (int i = 0; i < m_data.PathCount; i++)
                {
                    data.AppendRange(m_data.Branches[i], m_data.Paths[i]);
                }
                RemoveAllSources();
                m_persistent = data;
                ExpireSolution(true);
            }, SourceCount > 0);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var chunk = writer.CreateChunk("PersistentData");
            for (int i = 0; i < m_persistent.PathCount; i++)
            {
                var branch = chunk.CreateChunk("Branch", i);
                branch.SetString("Path", m_persistent.Paths[i].ToString());
                branch.SetInt32("Count", m_persistent.Branches[i].Count);
                for (int j = 0; j < m_persistent.Branches[i].Count; j++)
                {
                    var goo = m_persistent.Branches[i][j];
                    var item = branch.CreateChunk("Item", j);
                    if (goo != null)
                    {
                        item.SetString("TypeName", goo.GetType().FullName);
                        goo.Write(item);
                    }
                }
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            m_persistent = new GH_Structure<T>();
            var chunk = reader.FindChunk("PersistentData");
            for (int i = 0; chunk?.FindChunk("Branch", i) is GH_IReader branch; i++)
            {
                var items = m_persistent.EnsurePath(GH_Path.Parse(branch.GetString("Path")));
                for (int j = 0; j < branch.GetInt32("Count"); j++)
                {
                    var item = branch.FindChunk("Item", j);
                    var type = item.ItemExists("TypeName") ? GH_ComponentServer.FindType(item.GetString("TypeName")) : null;
                    var goo = type == null ? null : (T)Activator.CreateInstance(type);
                    goo?.Read(item);
                    items.Add(goo);
                }
            }
            return base.Read(reader);
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of numbers", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("3d6d83f2-b97c-4f71-80bd-765d7af1191d");
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integers", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("37238a59-4e3a-49d5-9200-b9b52c36a41d");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("44fe680f-8513-48a8-b315-aeae47af5088");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of booleans", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("dcb762fd-e532-4c20-8a71-6f1febd7054a");
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of colours", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("324e7b09-509e-405d-925a-d465e19ef91e");
    }

    public class Param_Guid : GH_PersistentParam<GH_Guid>
    {
        public Param_Guid() : base("Guid", "ID", "Contains a collection of globally unique identifiers", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("c70c844f-77ef-4ba2-819e-1846ec0e5997");
    }

    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "D", "Contains a collection of any kind of data", "Params", "Primitive")
        {
        }

        public override Guid ComponentGuid => new Guid("7c2e2f1d-02a7-43ac-99f8-591e0de2dc15");
    }
}

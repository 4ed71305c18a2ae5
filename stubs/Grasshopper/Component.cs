// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): components, their input and
// output parameters, and the data access through which SolveInstance reads and writes them, iteration by
// iteration.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GH_IO.Serialization;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParameterSide
    {
        Input, Output
    }

    public interface IGH_Component : IGH_ActiveObject, IGH_PreviewObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
        bool SetDataTree(string name, IGH_Structure tree);
    }

    public class GH_ComponentParamServer
    {
        private readonly GH_Component m_owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            m_owner = owner;
        }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public int IndexOfInputParam(string name) => Input.FindIndex(p => p.Name == name);

        public int IndexOfOutputParam(string name) => Output.FindIndex(p => p.Name == name);

        public bool RegisterInputParam(IGH_Param param) => Register(Input, param, Input.Count);

        public bool RegisterOutputParam(IGH_Param param) => Register(Output, param, Output.Count);

        public bool RegisterOutputParam(IGH_Param param, int index) => Register(Output, param, index);

        private bool Register(List<IGH_Param> list, IGH_Param param, int index)
        {
            if (param == null || list.Contains(param))
            {
                return false;
            }
            ((GH_ActiveObject)param).m_owner = m_owner;
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), param);
            return true;
        }

        public bool UnregisterInputParameter(IGH_Param param)
        {
            if (!Input.Remove(param))
            {
                return false;
            }
            param.RemoveAllSources();
            ((GH_ActiveObject)param).m_owner = null;
            return true;
        }

        public bool UnregisterOutputParameter(IGH_Param param)
        {
            if (!Output.Remove(param))
            {
                return false;
            }
            foreach (var recipient in param.Recipients.ToList())
            {
                recipient.RemoveSource(param);
            }
            ((GH_ActiveObject)param).m_owner = null;
            return true;
        }

        /// <summary>Tells the host the parameter lists changed: the component's layout and data are stale.</summary>
        public void OnParametersChanged()
        {
            m_owner.Attributes.ExpireLayout();
            m_owner.ExpireSolution(false);
            m_owner.OnDisplayExpired(false);
        }
    }

    public abstract partial class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component()
        {
            RegisterParams();
        }

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterParams();
        }

        private void RegisterParams()
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; private set; }
        public string Message { get; set; }
        public bool Hidden { get; set; }

        /// <summary>How many times SolveInstance ran in the current solution (1 during the first call).</summary>
        public int RunCount { get; private set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void BeforeSolveInstance()
        {
        }

        protected virtual void AfterSolveInstance()
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new Attributes.GH_ComponentAttributes(this);
        }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var param in Params.Input.Concat(Params.Output))
            {
                ((GH_ActiveObject)param).ClearData();
            }
        }

        internal override IEnumerable<IGH_DocumentObject> Downstream() => Params.Output.SelectMany(p => p.Recipients).Select(Top);

        internal override IEnumerable<IGH_DocumentObject> Upstream() => Params.Input.SelectMany(p => p.Sources).Select(Top);

        /// <summary>
        /// Collects the inputs and runs SolveInstance once per iteration: branches are matched by index and,
        /// within a branch, item inputs by index (the longest list rules, shorter ones repeat their last item);
        /// list inputs get the whole branch, tree inputs the whole tree.
        /// </summary>
        internal override void Solve()
        {
            ClearData();
            RunCount = 0;
            m_expired = false;
            if (Locked)
            {
                return;
            }
            foreach (var param in Params.Input)
            {
                ((IGH_ParamData)param).Collect();
            }
            var missing = Params.Input.Where(p => !p.Optional && p.VolatileData.DataCount == 0).ToList();
            foreach (var param in missing)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {param.NickName} failed to collect data");
            }
            if (missing.Count > 0)
            {
                return;
            }
            Run(BeforeSolveInstance);
            var master = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault(p => p.VolatileData.PathCount > 0);
            int branchCount = master?.VolatileData.PathCount ?? 1;
            for (int b = 0; b < branchCount; b++)
            {
                var branches = Params.Input.Select(p => BranchOf(p, b)).ToList();
                var path = master?.VolatileData.Paths[b] ?? new GH_Path(0);
                int items = Params.Input.Where(p => p.Access == GH_ParamAccess.item).Select(p => BranchOf(p, b).Count).DefaultIfEmpty(1).Max();
                for (int i = 0; i < Math.Max(1, items); i++)
                {
                    var access = new DataAccess(this, branches, i, path, RunCount++);
                    Run(() => SolveInstance(access));
                }
            }
            Run(AfterSolveInstance);
        }

        // An exception thrown while solving becomes an error message of the component, as in the host.
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception: " + (e.InnerException ?? e).Message);
            }
        }

        private static IList BranchOf(IGH_Param param, int index)
        {
            var data = param.VolatileData;
            return data.PathCount == 0 ? new List<IGH_Goo>() : data.get_Branch(data.Paths[Math.Min(index, data.PathCount - 1)]);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("Hidden", Hidden);
            WriteParams(writer, "param_input", Params.Input);
            WriteParams(writer, "param_output", Params.Output);
            return true;
        }

        private static void WriteParams(GH_IWriter writer, string name, List<IGH_Param> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var chunk = writer.CreateChunk(name, i);
                chunk.SetString("TypeName", list[i].GetType().FullName);
                list[i].Write(chunk);
            }
        }

        public override bool Read(GH_IReader reader)
        {
            Hidden = reader.GetBoolean("Hidden");
            ReadParams(reader, "param_input", Params.Input);
            ReadParams(reader, "param_output", Params.Output);
            return base.Read(reader);
        }

        // Variable-parameter components get back the parameters they were saved with (matched by name, or
        // created by type); the others read their fixed parameters in order.
        private void ReadParams(GH_IReader reader, string name, List<IGH_Param> list)
        {
            var saved = new List<IGH_Param>();
            for (int i = 0; reader.FindChunk(name, i) is GH_IReader chunk; i++)
            {
                var param = this is IGH_VariableParameterComponent
                    ? list.FirstOrDefault(p => p.Name == chunk.GetString("Name") && !saved.Contains(p))
                      ?? (GH_ComponentServer.FindType(chunk.GetString("TypeName")) is Type type ? (IGH_Param)Activator.CreateInstance(type) : null)
                    : i < list.Count ? list[i] : null;
                if (param != null)
                {
                    param.Read(chunk);
                    saved.Add(param);
                }
            }
            if (this is IGH_VariableParameterComponent)
            {
                foreach (var param in list.ToList())
                {
                    if (list == Params.Input)
                    {
                        Params.UnregisterInputParameter(param);
                    }
                    else
                    {
                        Params.UnregisterOutputParameter(param);
                    }
                }
                foreach (var param in saved)
                {
                    if (list == Params.Input)
                    {
                        Params.RegisterInputParam(param);
                    }
                    else
                    {
                        Params.RegisterOutputParam(param);
                    }
                }
            }
        }

        public class GH_InputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            public IGH_Param this[int index] => m_owner.Params.Input[index];
            public int ParamCount => m_owner.Params.Input.Count;

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameter.Name = name;
                parameter.NickName = nickname;
                parameter.Description = description;
                parameter.Access = access;
                m_owner.Params.RegisterInputParam(parameter);
                return ParamCount - 1;
            }

            private int Add<G>(GH_PersistentParam<G> param, string name, string nickname, string description, GH_ParamAccess access, object @default)
                where G : class, IGH_Goo
            {
                int index = AddParameter(param, name, nickname, description, access);
                if (@default != null)
                {
                    param.SetPersistentData(@default);
                }
                return index;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default = null) =>
                Add(new Param_String(), name, nickname, description, access, @default);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? @default = null) =>
                Add(new Param_Number(), name, nickname, description, access, @default);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? @default = null) =>
                Add(new Param_Integer(), name, nickname, description, access, @default);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool? val = null) =>
                Add(new Param_Boolean(), name, nickname, description, access, val);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color? @default = null) =>
                Add(new Param_Colour(), name, nickname, description, access, @default);

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access, null);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access, null);

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Mesh(), name, nickname, description, access, null);

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Plane(), name, nickname, description, access, null);
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            private int Add(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name;
                param.NickName = nickname;
                param.Description = description;
                param.Access = access;
                m_owner.Params.RegisterOutputParam(param);
                return m_owner.Params.Output.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);

            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Colour(), name, nickname, description, access);

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);

            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Geometry(), name, nickname, description, access);
        }

        /// <summary>One iteration's view of the component's parameters.</summary>
        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component m_component;
            private readonly List<IList> m_branches;
            private readonly int m_item;
            private readonly GH_Path m_path;

            public DataAccess(GH_Component component, List<IList> branches, int item, GH_Path path, int iteration)
            {
                m_component = component;
                m_branches = branches;
                m_item = item;
                m_path = path;
                Iteration = iteration;
            }

            public int Iteration { get; }

            private int In(string name) => m_component.Params.Input.FindIndex(p => p.Name == name || p.NickName == name);

            private int Out(string name) => m_component.Params.Output.FindIndex(p => p.Name == name || p.NickName == name);

            private bool TryGet<T>(object data, out T value)
            {
                value = default;
                if (data == null)
                {
                    return false;
                }
                if (data is T t)
                {
                    value = t;
                    return true;
                }
                var goo = (IGH_Goo)data;
                if (goo.CastTo(out value))
                {
                    return true;
                }
                if (GH_Convert.TryCast(goo, typeof(T), out var cast))
                {
                    value = (T)cast;
                    return true;
                }
                if (GH_Convert.ToGooOf(goo, typeof(T)) is T converted)
                {
                    value = converted;
                    return true;
                }
                m_component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
                return false;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                if (index < 0 || index >= m_branches.Count || m_branches[index].Count == 0)
                {
                    return false;
                }
                var branch = m_branches[index];
                if (!TryGet(branch[Math.Min(m_item, branch.Count - 1)], out T value))
                {
                    return false;
                }
                destination = value;
                return true;
            }

            public bool GetData<T>(string name, ref T destination) => GetData(In(name), ref destination);

            public bool GetDataList<T>(int index, List<T> list)
            {
                if (index < 0 || index >= m_branches.Count)
                {
                    return false;
                }
                foreach (var item in m_branches[index])
                {
                    if (item == null)
                    {
                        list.Add(default);
                    }
                    else if (TryGet(item, out T value))
                    {
                        list.Add(value);
                    }
                }
                return m_branches[index].Count > 0;
            }

            public bool GetDataList<T>(string name, List<T> list) => GetDataList(In(name), list);

            public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
            {
                tree = new GH_Structure<T>();
                if (index < 0 || index >= m_branches.Count)
                {
                    return false;
                }
                var data = m_component.Params.Input[index].VolatileData;
                foreach (var path in data.Paths)
                {
                    var branch = tree.EnsurePath(path);
                    foreach (var item in data.get_Branch(path))
                    {
                        branch.Add(TryGet(item, out T value) ? value : default);
                    }
                }
                return true;
            }

            public bool GetDataTree<T>(string name, out GH_Structure<T> tree) where T : IGH_Goo => GetDataTree(In(name), out tree);

            private IGH_ParamData Output(int index) =>
                index >= 0 && index < m_component.Params.Output.Count ? (IGH_ParamData)m_component.Params.Output[index] : null;

            public bool SetData(int index, object data) => Output(index)?.Append(data, m_path) == true;

            public bool SetData(string name, object data) => SetData(Out(name), data);

            public bool SetDataList(int index, IEnumerable data)
            {
                var output = Output(index);
                if (output == null)
                {
                    return false;
                }
                bool ok = true;
                foreach (var item in data ?? new object[0])
                {
                    ok &= output.Append(item, m_path);
                }
                return ok;
            }

            public bool SetDataList(string name, IEnumerable data) => SetDataList(Out(name), data);

            public bool SetDataTree(int index, IGH_Structure tree)
            {
                var output = Output(index);
                if (output == null || tree == null)
                {
                    return false;
                }
                bool ok = true;
                foreach (var path in tree.Paths)
                {
                    foreach (var item in tree.get_Branch(path))
                    {
                        ok &= output.Append(item, path);
                    }
                }
                return ok;
            }

            public bool SetDataTree(string name, IGH_Structure tree) => SetDataTree(Out(name), tree);
        }
    }
}

/*
 * Builds Grasshopper components whose inputs and outputs come from a fixed catalogue of named
 * parameter templates, which users can show, add or hide at runtime. Subclasses fill the catalogue
 * with AddParam. CreateAllParams, the menu opened by CreateParameter and the undo record all place
 * duplicates of those templates on the component. DefaultValues holds the last value of each
 * unwired input and is refreshed before every solve, so an input that is hidden and shown again
 * gets its value back through ParamWithData. Write and Read carry one sample value per name
 * through saved files.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using GH_IO.Types;
using Rhino.Geometry;
using Rhino.Runtime;
using RENLAVIA.CorePublic;

namespace RENLAVIA.CorePublic.Components
{
    /// <summary>
    /// Base for catalogue components. Parameters are matched to their templates by name on both the
    /// input side and the output side.
    /// </summary>
    public abstract class LINK_PassthroughComponent : Grasshopper_TemplatePublic, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Templates keyed by name. Placed parameters are duplicates made by DuplicateParam or
        /// ParamWithData. The one exception is when ParamWithData gets empty data: then it returns
        /// the template itself, and that template is what gets registered.
        /// </summary>
        public Dictionary<string, IGH_Param> AvailableParams = new Dictionary<string, IGH_Param>();
        /// <summary>
        /// Last known value for each input name. Only the first item of each structure is ever
        /// applied or saved.
        /// </summary>
        public Dictionary<string, IGH_Structure> DefaultValues { get; set; } = new Dictionary<string, IGH_Structure>();

        protected LINK_PassthroughComponent(string name, string nickname, string description, string subcategory = "8 | Unplaced", RENLAVIA.CorePublic.ColorScheme colorScheme = RENLAVIA.CorePublic.ColorScheme.standard, string copyright = "") :
            base(name, nickname, description, subcategory, colorScheme, copyright)
        {
            ;
        }

        /// <summary>
        /// Returns a duplicate of param whose persistent data is the first item of data. That item
        /// is unwrapped through its Value property and rewrapped by GH_Convert.ToGoo. If data holds
        /// no item, param itself is returned. A structure holding 5, 6 and 7 yields a copy that
        /// holds only 5.
        /// </summary>
        public static IGH_Param ParamWithData(IGH_Param param, IGH_Structure data)
        {
            if (data.AllData(true).FirstOrDefault() is IGH_Goo goo)
            {
                IGH_Param copy = DuplicateParam(param);
                Type[] types = new Type[] { typeof(object[]) };
                // SetPersistentData(object[]) is reached by reflection because IGH_Param does not
                // declare it.
                copy.GetType().GetMethod("SetPersistentData", types).Invoke(copy, new object[] { new object[] { GH_Convert.ToGoo(goo.GetType().GetProperty("Value").GetValue(goo, null)) } });
                return copy;
            }

            return param;
        }

        /// <summary>
        /// Places every catalogue entry that is missing on either side. A missing input gets its
        /// stored default when one exists; a missing output is appended as a copy without data.
        /// Parameters already present are left alone, so calling this again adds nothing.
        /// </summary>
        protected void CreateAllParams()
        {
            foreach (string key in AvailableParams.Keys)
            {
                if (Params.IndexOfInputParam(key) == -1)
                {
                    if (DefaultValues.TryGetValue(key, out IGH_Structure data))
                    {
                        Params.RegisterInputParam(ParamWithData(AvailableParams[key], data));
                    }
                    else
                    {
                        Params.RegisterInputParam(DuplicateParam(AvailableParams[key], true));
                    }
                }
                

                if (Params.IndexOfOutputParam(key) == -1) { Params.RegisterOutputParam(DuplicateParam(AvailableParams[key], false)); }
            }
        }

        /// <summary>
        /// Configures baseParam as a catalogue template and registers it. Name and NickName both
        /// become name. Dictionary.Add throws if that name is already in the catalogue.
        /// </summary>
        public IGH_Param AddParam(IGH_Param baseParam, string name, string description = null, GH_ParamAccess access = GH_ParamAccess.item, object defaultValue = null, bool optional = true, bool hidden = false)
        {
            baseParam.Access = access;
            baseParam.Name = baseParam.NickName = name;
            baseParam.Description = description ?? name;

            // A non-null default becomes the template's persistent data, so copies made with
            // copyData carry it.
            if (defaultValue != null)
            {
                Type[] types = new Type[] { typeof(object[]) };
                baseParam.GetType().GetMethod("SetPersistentData", types).Invoke(baseParam, new object[] { new object[] { GH_Convert.ToGoo(defaultValue) } });
            }

            baseParam.Optional = optional;
            if (hidden && baseParam is IGH_PreviewObject previewObject)
            {
                previewObject.Hidden = true;
            }

            // The template's VolatileData structure becomes the starting default for this name.
            DefaultValues[name] = baseParam.VolatileData;
            AvailableParams.Add(name, baseParam);
            return baseParam;
        }

        public IGH_Param AddParam(IGH_Param baseParam, string name, string description, object defaultValue, bool optional = true, bool hidden = false)
            => AddParam(baseParam, name, description, GH_ParamAccess.item, defaultValue, optional, hidden);

        // an input whose geometry keeps its preview in the viewport
        public IGH_Param AddParamWithPreview(IGH_Param baseParam, string name, string description, GH_ParamAccess access)
            => AddParam(baseParam, name, description, access, hidden: false);

        /// <summary>
        /// Before each solve, every input with no wires records its current data as the default.
        /// This is how a typed-in value survives the input being hidden, and it is also what Write
        /// saves.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
            foreach (IGH_Param param in Params.Input)
            {
                if (param.SourceCount == 0)
                {
                    this.DefaultValues[param.Name] = param.VolatileData;
                }
            }
            base.BeforeSolveInstance();
        }

        /// <summary>
        /// Insertion is allowed only while that side shows fewer parameters than the catalogue
        /// holds. With 4 templates and 4 inputs shown, no further input can be added.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            switch (side)
            {
                case GH_ParameterSide.Input:
                    return Params.Input.Count < AvailableParams.Count;
                case GH_ParameterSide.Output:
                    return Params.Output.Count < AvailableParams.Count;
            };
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Outputs can always be removed. Inputs can be removed only when optional, and
            // DuplicateParam makes every copy optional.
            return side == GH_ParameterSide.Output || Params.Input[index].Optional;
        }

        /// <summary>
        /// Opens a menu at the cursor that lists the templates not yet on that side, then returns
        /// null. The parameter is registered later by the click handler of the chosen item, through
        /// the private AddParam.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (string key in AvailableParams.Keys)
            {
                if (side == GH_ParameterSide.Input ? Params.IndexOfInputParam(key) == -1 : Params.IndexOfOutputParam(key) == -1)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(key);
                    // index is captured when the menu opens; for outputs it becomes the insertion
                    // position after the click.
                    item.Click += (s, e) => { AddParam(key, side, in index); };
                    menu.Items.Add(item);
                }
            }
            menu.Show(Cursor.Position);
            return null;
        }

        /// <summary>
        /// Inputs ignore index and are appended, using the stored default when one exists. Outputs
        /// are inserted at index. The layout is then refreshed and the solution expired, so the new
        /// parameter appears and is computed.
        /// </summary>
        private void AddParam(string key, GH_ParameterSide side, in int index)
        {
            switch (side)
            {
                case GH_ParameterSide.Input:
                    if (Params.IndexOfInputParam(key) == -1)
                    {
                        if (DefaultValues.TryGetValue(key, out IGH_Structure data))
                        {
                            Params.RegisterInputParam(ParamWithData(AvailableParams[key], data));
                        }
                        else
                        {
                            Params.RegisterInputParam(DuplicateParam(AvailableParams[key], true));
                        }
                    }
                    break;
                case GH_ParameterSide.Output:
                    Params.RegisterOutputParam(DuplicateParam(AvailableParams[key], false), index);
                    break;
            }
            Params.OnParametersChanged();
            Attributes.PerformLayout();
            ExpireSolution(true);
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        public void VariableParameterMaintenance()
        {

        }

        /// <summary>
        /// Creates a fresh parameter of the same runtime type, which needs a public parameterless
        /// constructor, and copies its description fields and access. The copy is always optional,
        /// and it is hidden whenever param is a preview object. With copyData, only the first
        /// persistent item is carried over: a parameter holding 1, 2 and 3 gives a copy holding 1.
        /// </summary>
        internal static IGH_Param DuplicateParam(IGH_Param param, bool copyData = false)
        {
            Type type = param.GetType();
            IGH_Param copy = (IGH_Param)Activator.CreateInstance(type);
            ((GH_InstanceDescription)copy).CopyFrom(param);
            
            copy.Access = param.Access;
            copy.Optional = true;

            if (copyData)
            {
                // PersistentData is read by reflection because the concrete generic parameter type
                // is not known here.
                var data = type.GetProperty("PersistentData").GetValue(param, null);
                if ((int)data.GetType().GetProperty("DataCount").GetValue(data) > 0)
                {
                    var sample = ((IGH_StructureEnumerator)data.GetType().GetMethod("AllData").Invoke(data, new object[] { true })).FirstOrDefault();
                    Type[] types = new Type[] { typeof(object[]) };
                    copy.GetType().GetMethod("SetPersistentData", types).Invoke(copy, new object[] { new object[] { GH_Convert.ToGoo(sample) } });
                }
            }

            if (param is IGH_PreviewObject)
            {
                ((IGH_PreviewObject)copy).Hidden = true;
            }

            return copy;
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_Component.Menu_AppendItem(menu, "Show all parameters", new EventHandler(ShowAllParameters));
            GH_Component.Menu_AppendItem(menu, "Hide unconnected parameters", new EventHandler(HideUnconnected));
        }

        internal void ShowAllParameters(Object sender, EventArgs e)
        {
            // Places every catalogue parameter. Nothing is recorded for undo on this path.
            CreateAllParams();
            VariableParameterMaintenance();
            ExpireSolution(true);
        }

        /// <summary>
        /// Removes outputs that have no recipients and optional inputs that have no sources. The
        /// undo record is built first so that it snapshots the parameters before any are removed.
        /// </summary>
        internal void HideUnconnected(Object sender, EventArgs e)
        {
            var record = new GH_UndoRecord { Name = "Hide unconnected" };
            record.AddAction(new UnconnectedUndoRecord(this));

            //outputs
            for (var i = Params.Output.Count - 1; i >= 0; i--)
            {
                // Both loops run backwards, so removing a parameter does not shift the ones still
                // to be visited.
                var param = Params.Output[i];
                if (param.Recipients.Count == 0)
                {
                    Params.UnregisterOutputParameter(param);
                }
            }

            for (var i = Params.Input.Count - 1; i >= 0; i--)
            {
                var param = Params.Input[i];
                // Required inputs stay even when they have no wire.
                if (param.SourceCount == 0 && param.Optional)
                {
                    Params.UnregisterInputParameter(param);
                }
            }

            Params.OnParametersChanged();

            Attributes.ExpireLayout();
            Attributes.PerformLayout();

            VariableParameterMaintenance();

            if (sender != null) // a redo (no sender) hides again under its own record
                Instances.ActiveCanvas.Document.UndoUtil.RecordEvent(record);
            ExpireSolution(true);
        }

        /// <summary>
        /// Undo state for one HideUnconnected call. It keeps copies of every input with its first
        /// persisted value, and the names of the outputs that had no recipients.
        /// </summary>
        private class UnconnectedUndoRecord : GH_UndoAction
        {
            private readonly LINK_PassthroughComponent m_component;
            private readonly List<string> hiddenOutputNames = new List<string>();

            private readonly Dictionary<string, IGH_Param> InputParamsWithData = new Dictionary<string, IGH_Param>();

            public UnconnectedUndoRecord(LINK_PassthroughComponent component)
            {
                m_component = component;

                foreach (IGH_Param param in component.Params.Input)
                {
                    // Every input is copied, not only those about to be hidden. Dictionary.Add
                    // throws if two inputs share a name.
                    InputParamsWithData.Add(param.Name, DuplicateParam(param, true));
                }

                hiddenOutputNames = component.Params.Output
                    .Where(p => p.Recipients.Count == 0)
                    .Select(i => i.Name)
                    .ToList();
            }
            protected override void Internal_Redo(GH_Document doc)
            {
                // Redo hides again with a null sender, so no second undo record is added.
                m_component.HideUnconnected(null, null);
            }

            protected override void Internal_Undo(GH_Document doc)
            {
                // Hidden outputs are appended at the end, so their former positions are not
                // restored.
                foreach (string key in hiddenOutputNames)
                {
                    m_component.Params.RegisterOutputParam(DuplicateParam(m_component.AvailableParams[key], false));
                }

                foreach (string key in InputParamsWithData.Keys)
                {
                    // Only inputs missing from the component are re-added from their snapshot
                    // copies.
                    if (m_component.Params.IndexOfInputParam(key) == -1)
                        m_component.Params.RegisterInputParam(DuplicateParam(InputParamsWithData[key], true));
                }

                m_component.Params.OnParametersChanged();
                m_component.Attributes.ExpireLayout();
                m_component.Attributes.PerformLayout();
                Instances.ActiveCanvas.Update();
                m_component.ExpireSolution(true);
            }
        }

        /// <summary>
        /// Under inputParameters, saves one sub-chunk for each unwired input, named after the
        /// parameter. Connected inputs are skipped because their value arrives through the wire. A
        /// stored default for the same name then replaces that chunk.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            GH_IO.Serialization.GH_IWriter chunk = writer.CreateChunk("inputParameters");
            for (int i = 0; i < Params.Input.Count; i++)
            {
                if (Params.Input[i].SourceCount > 0) { continue; }
                if (chunk.Chunks.Any(c => c.Name == Params.Input[i].Name))
                {
                    // Removing any same-named chunk first keeps a single entry per name.
                    chunk.RemoveChunk(chunk.Chunks.First(c => c.Name == Params.Input[i].Name));
                }
                GH_IWriter paramChunk = chunk.CreateChunk(Params.Input[i].Name);
                Params.Input[i].Write(paramChunk);
            }
            foreach (string key in DefaultValues.Keys)
            {
                var param = Params.Input.FirstOrDefault(p => p.Name == key);
                // Defaults of hidden inputs are saved as well, since no parameter with that name
                // is present.
                if (param != null && param.SourceCount > 0) { continue; }
                var sample = DefaultValues[key].AllData(true).FirstOrDefault();
                if (sample != null)
                {
                    for (int i = chunk.Chunks.Count - 1; i >= 0; i--)
                    {
                        if (chunk.Chunks[i].Name == key) { chunk.RemoveChunk(chunk.Chunks[i]); }
                    }
                    // Any exception thrown while writing the sample is ignored.
                    try
                    {
                        GH_IWriter defaultParam = chunk.CreateChunk(key);
                        sample.Write(defaultParam);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return base.Write(writer);
        }

        /// <summary>
        /// Rebuilds DefaultValues from the inputParameters chunks before the base class restores
        /// the parameters. Each entry becomes a one-item structure chosen by item type. Chunks with
        /// no items, or of any other type, leave no default.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            var chunk = reader.FindChunk("inputParameters");
            if (chunk != null)
            {
                foreach (GH_IChunk paramChunk in chunk.Chunks)
                {
                    if (paramChunk.Items.Count < 1) { continue; }
                    // A chunk with exactly two items whose second item is a string gives a
                    // GH_String from that second item. Otherwise the type of the first item
                    // decides.
                    if (paramChunk.ItemCount == 2 && paramChunk.Items[1].Type == GH_Types.gh_string) // + data
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        data.Append(new GH_String(paramChunk.Items[1]._string));
                        DefaultValues[paramChunk.Name] = data;
                    }
                    else if (paramChunk.Items[0].Type == GH_Types.gh_double)
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        data.Append(new GH_Number(paramChunk.Items[0]._double));
                        DefaultValues[paramChunk.Name] = data;
                    }
                    else if (paramChunk.Items[0].Type == GH_Types.gh_int32)
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        data.Append(new GH_Integer(paramChunk.Items[0]._int32));
                        DefaultValues[paramChunk.Name] = data;
                    }
                    else if (paramChunk.Items[0].Type == GH_Types.gh_drawing_color)
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        data.Append(new GH_Colour(paramChunk.Items[0]._drawing_color));
                        DefaultValues[paramChunk.Name] = data;
                    }
                    else if (paramChunk.Items[0].Type == GH_Types.gh_point3d)
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        var point = paramChunk.Items[0]._point3d;
                        data.Append(new GH_Point(new Point3d(point.x, point.y, point.z)));
                        DefaultValues[paramChunk.Name] = data;
                    }
                    else if (paramChunk.Items[0].Type == GH_Types.gh_bool)
                    {
                        var data = new GH_Structure<IGH_Goo>();
                        data.Append(new GH_Boolean(paramChunk.Items[0]._bool));
                        DefaultValues[paramChunk.Name] = data;
                    }
                }
            }
            
            return base.Read(reader);
        }
    }
}

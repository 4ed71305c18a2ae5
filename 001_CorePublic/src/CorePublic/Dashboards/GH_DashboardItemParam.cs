/*
 * Provides a Grasshopper parameter that holds dashboard items, draws their associated geometry in
 * Rhino viewports, bakes it, and reports a clipping box around it. Incoming data of other types is
 * converted by GH_DashboardItemParameter_Caster, which looks for a DashboardItem property or a
 * GetDashboardItem method through reflection. The shaded and wire preview passes each walk every
 * item's AssociatedGeometry, pick a drawing call by geometry type, and then hand over to the base
 * preview for the parameter's own data. The context menu adds an export entry for the items held
 * when the menu is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards.Abstract;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Eto.Forms;
using System.Windows.Forms;
using RENLAVIA.CorePublic.Resources;
using Rhino.UI;
using RENLAVIA.CorePublic.Setup;

namespace RENLAVIA.CorePublic.Dashboards
{
    public class GH_DashboardItemParam : EP_DashboardItemParamBase<DashboardItem>, IGH_BakeAwareObject, IGH_PreviewObject
    {
        public Guid InternalGuid = new Guid("00000000-0000-0000-0000-000DA5F80AFD");

        public GH_DashboardItemParam() : 
            base("Param Dashboard Item",
                "Param Dashboard Item", 
                "Contains a LINK Dashboard Item", 
                ConfigCorePublic.Subcategories.Params)
        {
        }

        /// <summary>
        /// Grasshopper identifies this parameter type in saved definitions by this fixed id, so
        /// changing it would keep existing files from finding the parameter.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("13370000-0000-0000-0000-000DA5F80AFD"); }
        }

        bool IGH_BakeAwareObject.IsBakeCapable => true;
        bool IGH_PreviewObject.Hidden { get; set; }
        bool IGH_PreviewObject.IsPreviewCapable => true;
        public override GH_Exposure Exposure => GH_Exposure.septenary;
        /// <summary>
        /// Both prompts return cancel, so the parameter's set-data menu entries produce no items.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<DashboardItem> values)
        {
            values = new List<DashboardItem>();
            return GH_GetterResult.cancel;
        }
        protected override GH_GetterResult Prompt_Singular(ref DashboardItem value)
        {
            value = new DashboardItem();
            return GH_GetterResult.cancel;
        }
        /// <summary>
        /// Grasshopper uses this box to fit the preview clipping planes; it spans the geometry of
        /// the items that have some.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                return GetBoundingBox();
            }
        }
        /// <summary>
        /// Starts from the first item that has geometry and unions in each later one whose
        /// UpdateBoundingBox succeeds. When no item carries geometry, BoundingBox.Unset is
        /// returned.
        /// </summary>
        private BoundingBox GetBoundingBox()
        {
            var geometryEnumerable =
                m_data
                .OfType<DashboardItem>()
                .Where(item => item != null && item.AssociatedGeometry.Count > 0);

            var firstWithGeometry = geometryEnumerable.FirstOrDefault();
            var boundingBox = BoundingBox.Unset;
            if (firstWithGeometry != null
                && firstWithGeometry.UpdateBoundingBox())
            {
                boundingBox = firstWithGeometry.Boundingbox.Value;
            }
            else
            {
                return boundingBox;
            }

            foreach (var item in geometryEnumerable.Skip(1))
            {
                if (item.UpdateBoundingBox())
                {
                    boundingBox.Union(item.Boundingbox.Value);
                }
            }
            return boundingBox;
        }
        /// <summary>
        /// The interface bake forwards with no attributes, the same as the two-argument public
        /// overload.
        /// </summary>
        void IGH_BakeAwareObject.BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            BakeGeometry(doc, null, obj_ids);
        }
        public void BakeGeometry(Rhino.RhinoDoc doc, List<Guid> obj_ids)
        {
            BakeGeometry(doc, null, obj_ids);
        }
        /// <summary>
        /// Each item bakes its own geometry with the given attributes, which are null when called
        /// from either shorter overload.
        /// </summary>
        public void BakeGeometry(Rhino.RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            foreach (var obj in m_data)
            {
                ((DashboardItem)obj).BakeRhinoGeometries(att);
            }
        }
        /// <summary>
        /// Each item gets one material: its color as diffuse, a fixed grey emission, and 30%
        /// transparency unless MeshTransparencyOverride supplies a value. Geometry types not listed
        /// in the switch are not drawn in this pass.
        /// </summary>
        void IGH_PreviewObject.DrawViewportMeshes(IGH_PreviewArgs args)
        {
            foreach (var item in m_data.Cast<DashboardItem>())
            {
                if (item == null
                    || item.AssociatedGeometry == null
                    || item.AssociatedGeometry.Count == 0)
                {
                    continue;
                }

                var material = new DisplayMaterial
                {
                    Diffuse = item.Color,
                    Emission = Color.FromArgb(255, 150, 150, 150),
                    IsTwoSided = false,
                    Shine = 0.3,
                    Transparency = item.MeshTransparencyOverride ?? 0.30
                };

                foreach (var obj in item.AssociatedGeometry)
                {
                    if (obj == null) 
                    { 
                        continue; 
                    }

                    switch (obj)
                    {
                        // 3D text draws itself and does not use the item's material.
                        case Dashboard3dText dash3dText:
                            dash3dText.Draw(args.Display);
                            break;

                        case GH_Brep brepGoo:
                            args.Display.DrawBrepShaded(brepGoo.Value, material);
                            break;

                        // Meshes that carry vertex colors are shown in those colors instead of the
                        // material. Either way, their naked edges are outlined in the item color
                        // at width 2.
                        case GH_Mesh meshGoo:
                            if (meshGoo.Value.VertexColors.Count == 0)
                            {
                                args.Display.DrawMeshShaded(meshGoo.Value, material);
                            }
                            else
                            {
                                args.Display.DrawMeshFalseColors(meshGoo.Value);
                            }

                            var edges = meshGoo.Value.GetNakedEdges();
                            if (edges != null)
                            {
                                foreach (var polyline in edges)
                                {
                                    args.Display.DrawPolyline(polyline, item.Color, 2);
                                }
                            }
                            break;

                        case GH_Curve curveGoo:
                            args.Display.DrawCurve(curveGoo.Value, item.Color, 2);
                            break;

                        case GH_Point pointGoo:
                            args.Display.DrawPoint(pointGoo.Value);
                            break;

                        case GH_Line lineGoo:
                            args.Display.DrawLine(lineGoo.Value, item.Color, 2);
                            break;

                        case GH_Surface surfaceGoo:
                            args.Display.DrawBrepShaded(surfaceGoo.Value, material);
                            break;
                    }
                }
            }
            // The parameter's own data is previewed the standard way after the associated
            // geometry.
            Preview_DrawMeshes(args);
        }

        void IGH_PreviewObject.DrawViewportWires(IGH_PreviewArgs args)
        {
            foreach (var item in m_data.Cast<DashboardItem>())
            {
                if (item == null
                    || item.AssociatedGeometry.Count() <= 0)
                {
                    continue;
                }
                // Wires use the item color only in shaded preview mode and black otherwise.
                var color = args.Document.PreviewMode == GH_PreviewMode.Shaded ? item.Color : Color.Black;

                var material = new DisplayMaterial();
                material.Diffuse = item.Color;
                material.Emission = Color.FromArgb(255, 150, 150, 150);
                material.IsTwoSided = false;
                material.Shine = 0.3;
                material.Transparency = item.MeshTransparencyOverride ?? 0.30;

                foreach (var obj in item.AssociatedGeometry)
                {
                    if (obj == null)
                    {
                        continue;
                    }
                    else if (obj is GH_Brep brepGoo)
                    {
                        args.Display.DrawBrepWires(brepGoo.Value, color, -1);
                    }
                    else if (obj is GH_Mesh meshGoo)
                    {
                        args.Display.DrawMeshWires(meshGoo.Value, color);

                        var edges = meshGoo.Value.GetNakedEdges();
                        if (edges != null)
                        {
                            foreach (var polyline in edges)
                            {
                                args.Display.DrawPolyline(polyline, color, 2);
                            }
                        }
                    }
                    else if (obj is GH_Curve curveGoo)
                    {
                        args.Display.DrawCurve(curveGoo.Value, color, 2);
                    }
                    else if (obj is GH_Point pointGoo)
                    {
                        args.Display.DrawPoint(pointGoo.Value);
                    }
                    else if (obj is GH_Line lineGoo)
                    {
                        args.Display.DrawLine(lineGoo.Value, color, 2);
                    }
                    else if (obj is GH_Surface surfaceGoo)
                    {
                        args.Display.DrawBrepWires(surfaceGoo.Value, color);
                    }
                    else
                    {
                        // Any other goo is drawn only if it casts to a Rhino document object.
                        if (obj.CastTo<RhinoObject>(out var rhObj))
                        {
                            args.Display.DrawObject(rhObj);
                        }
                    }
                }
            }
            // Draws the parameter's own data wires the standard way after the associated geometry.
            Preview_DrawWires(args);
        }
        protected override DashboardItem PreferredCast(object data)
        {
            return GH_DashboardItemParameter_Caster.CastPreferred(data);
        }

        /// <summary>
        /// The item list is captured when the menu is built, so export uses the data held at that
        /// moment even if the parameter recomputes before the click.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            var items = m_data.Cast<DashboardItem>().ToList();

            var exportMenu = new ToolStripMenuItem("Export Data...");
            exportMenu.Click += (s, ev) => DashboardExport.ExportDashboardItemDialog(items);
            exportMenu.Image = Resources.Icons.Save;
            menu.Items.Add(exportMenu);

            base.AppendAdditionalMenuItems(menu);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return IconDashboardItemParam;
            }
        }
    }


    /// <summary>
    /// Resolves arbitrary data to a DashboardItem in a fixed order: null stays null, an actual
    /// DashboardItem is returned as is, then a public DashboardItem property is tried, then a
    /// GetDashboardItem method. Anything else yields null.
    /// </summary>
    public static class GH_DashboardItemParameter_Caster
    {
        public static DashboardItem CastPreferred(object data)
        {
            if (data == null)
            {
                return null;
            }

            // Fast path: already a DashboardItem
            if (data is DashboardItem di)
            {
                return di;
            }

            var type = data.GetType();

            // Common, well-known members first
            var prop = type.GetProperty("DashboardItem", BindingFlags.Public | BindingFlags.Instance);
            // If such a property exists, its value is returned as it is, even when null, and no
            // method is tried.
            if (prop != null && typeof(DashboardItem).IsAssignableFrom(prop.PropertyType))
            {
                return (DashboardItem)prop.GetValue(data);
            }

            // Favorite the method most likely to exist first (GetDashboardItem())
            // Fall back to any "GetDashboardItem" overloads (e.g., GetDashboardItem(int,int,bool))
            var method = type
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "GetDashboardItem" && typeof(DashboardItem).IsAssignableFrom(m.ReturnType))
                .OrderBy(m => m.GetParameters().Length) // prefer zero-arg, then smaller arity
                .FirstOrDefault();

            // No public GetDashboardItem with a matching return type gives null. Among overloads
            // with the same parameter count, OrderBy keeps the order in which reflection lists
            // them, so the first one listed wins.
            if (method == null)
            {
                return null;
            }

            // Invoke with sane defaults (avoid exceptions leaking).
            try
            {
                var ps = method.GetParameters();
                // Zero-argument methods get no arguments, and an (int, int, bool) overload gets
                // -1, 0 and false. Any other signature gets each parameter's declared default, or
                // else a zero value for value types and null for reference types.
                object[] args = ps.Length switch
                {
                    0 => Array.Empty<object>(),
                    3 when ps[0].ParameterType == typeof(int) &&
                            ps[1].ParameterType == typeof(int) &&
                            ps[2].ParameterType == typeof(bool) => new object[] { -1, 0, false },
                    _ => ps.Select(p => p.HasDefaultValue ? p.DefaultValue :
                                p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)
                          .ToArray()
                };

                return (DashboardItem)method.Invoke(data, args);
            }
            catch
            {
                // Any exception from the call, whether thrown inside the target method or by the
                // cast of its result, gives null instead of propagating.
                return null;
            }
        }
    }

}

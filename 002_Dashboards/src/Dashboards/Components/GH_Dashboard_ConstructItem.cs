/*
 * Builds a dashboard item from up to twenty optional inputs and returns it as a Grasshopper
 * component with no registered outputs of its own. SolveInstance starts from an inherited item
 * when one is connected, or from a blank item with this component's default colour. It lets each
 * connected input overwrite the matching value, then checks the sub items for repeats and links
 * them as children. It then writes the item and its fields to any outputs found by name. Each
 * result is also kept in a list that the "Export Data..." menu entry reads.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Components;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RENLAVIA.Dashboards.Components
{
   public class GH_Dashboard_ConstructItem : LINK_PassthroughComponent
   {
      /// <summary>
      /// Per-instance fallback colour; an alpha of 0 (the default Color value) means no colour has
      /// been picked yet.
      /// </summary>
      private Color defaultColor;
      /// <summary>
      /// Every item built during the current solution, one per SolveInstance run, kept for the
      /// export menu.
      /// </summary>
      private readonly List<DashboardItem> allItems = new List<DashboardItem>();
      public GH_Dashboard_ConstructItem()
       : base("Dashboard Item", "Dashboard Item", "Constructs a Dashboard Item.\nThis is the main object in our Dashboards setup.\nConnect it to a Show Dashboards component to visualize it in Rhino.", ConfigCorePublic.Subcategories.Dashboard, ColorScheme.Dashboard, "")
      { }


      public override GH_Exposure Exposure => GH_Exposure.primary;

      protected override void RegisterInputParams(GH_InputParamManager pManager)
      {
         // Picks a colour only while none is set, so running registration again keeps the same
         // colour for the _Color input default.
         if (defaultColor.A == 0)
         {
            defaultColor = ColorHelper.GetNextColor();
         }

         AddParam(new GH_DashboardItemParam(), "DashboardItem", "Use this to input a dashboard item from simulations.\n\nWe will use default values from the inherited item and overrule with values from this component.");

         AddParam(new Param_String(), "Name", "Name, this is the text that will be displayed.");
         AddParam(new Param_String(), "_Description", "Description, this text will be displayed on mouse over.");
         AddParam(new Param_Number(), "_Value", "Value");
         AddParam(new Param_Number(), "_MinValue", "MinValue\nDefault is 0");
         AddParam(new Param_Number(), "_MaxValue", "MaxValue\nDefault is 100");
         AddParam(new Param_Colour(), "_Color", "Color. Alpha is used.", defaultColor);
         AddParam(new Param_Colour(), "_TextColor", "TextColor. Alpha is not used.");
         AddParam(new GH_DashboardItemParam(), "_Sub items", "Sub items, input DashboardItems here to nest them into the collapsable structure.", GH_ParamAccess.list);

         AddParam(new Param_Boolean(), "_Show sub", "Determines whether to expand the sub items\nDefault is true"); 
         AddParam(new Param_GenericObject(), "_Targets", "Use the DashboardTarget component to set some targets", GH_ParamAccess.list);
         AddParam(new Param_String(), "_units", "units to show on mouse over etc");
         AddParam(new Param_String(), "_preUnits", "item to show before units, on mouse over etc\nCould be 'area' so the output became:\n'building 1    area: 4m2'");
         AddParam(new Param_Integer(), "_decimals", "Accuracy in decimals, use negative for rounding\n-2: 00\n-1: 00\n0: 0\n1: 0.0 (Default)\n2: 0.00\n3: 0.000");
         AddParam(new Param_Boolean(), "_showValues", "Append \"155m2\" to the name to show values", false, true); 
         AddParam(new Param_Number(), "_Mesh Transparency", "Input [0 - 1] transparency override for the preview mesh.");
         AddParam(new Param_Integer(), "_Show Child Geometries", "On mouse over, automatically also show the geometries of nested items?\nDefault is 0 (false)\nInput 2 for 2 levels\n3 for 3 levels of nesting..");
         AddParamWithPreview(new Param_Geometry(), "_Associated Geo", "associated geometry to highlight/select when mouse over.\nA colored mesh will show vertex colors.\nOther meshes will inherit color from component\nIf you like you can apply vertex alphas to control transparency. Otherwise use the mesh transparency input to override all vertex alphas.\nMeshes with no colorvertices will be shown with edges and meshes with colorvertices will be shown without edges.\n(This might be subject to change in an update)", GH_ParamAccess.list);

         AddParam(new Param_Guid(), "_HideGeo", "Geometry in the active document to HIDE when you mouseover this item",GH_ParamAccess.list);

         AddParam(new Param_Integer(), "_pinPreview", "pin the preview to the active 3d viewport\n0 = Off (Default)\n1 = On\n2 = On but hidden if children are mouse over");

         AddParam(new Param_String(), "_Prefered Bake Layer", "Prefered layer to be used for baking when right clink and select bake\nDefault is \"Dashboard_Outputs::DashboardItems\"");

         CreateAllParams();

         // Every input is made optional, so the component solves with any subset connected and
         // relies on the local defaults for the rest.
         for(int i = 0; i < pManager.ParamCount; i++)
         {
            // dont need input
            pManager[i].Optional = true;
         }

      }

      /// <summary>
      /// No outputs are registered here; SolveInstance looks each output up by name and skips it
      /// when the index is negative.
      /// </summary>
      protected override void RegisterOutputParams(GH_OutputParamManager pManager)
      {
      }

      public override void AddedToDocument(GH_Document document)
      {
         // Gives each component placed in a document a new colour from the helper's sequence.
         defaultColor = ColorHelper.GetNextColor();
         base.AddedToDocument(document);
      }

      protected override void SolveInstance(IGH_DataAccess DA)
      {
         // RunCount is 1 on the first iteration of a solution, so the export list holds only items
         // from the latest solution.
         if(RunCount == 1)
            allItems.Clear();

         var inheritItem = GhDataAccessHelper.Fetch<DashboardItem>(DA, this, "DashboardItem");

         // feed default values
         var item = inheritItem ?? new DashboardItem(null, null, null, null, null, null, DefaultValues.ContainsKey("_Color") ? (Color?)null : defaultColor, null);

         string name  = null ;
         string desc = null;
         // -1337 marks "no value given": with no inherited item and nothing on _Value it stays
         // -1337 and is turned into 0 below.
         double val = -1337;
         double minValue = 0;
         double maxValue = 100;
         Color col = defaultColor;
         Color textcol = Color.Black;
         List<Guid> hideGeo = new List<Guid>();

         List<DashboardItem> subItems = new List<DashboardItem>();
         bool showSubItems = true;
         List<DashboardTarget> targets = new List<DashboardTarget>();
         string units = null;
         string preunits = null;
         int decimals = 1; // 1dec by default
         bool inName = false;

         double meshTransparencyOverride = -1;
         int showChildGeos = 0;
         List<IGH_GeometricGoo> associatedGeo = new List<IGH_GeometricGoo>();
         var pinnedPreview = 0;
         string preferredBakeLayer = null;

         if(item != null)
         {
            name = item.Name;
            desc = item.Description;
            val = item.Value;
            minValue = item.MinValue;
            maxValue = item.MaxValue;
            // The inherited colour is used only if that item had one set explicitly; otherwise the
            // component's default colour stays.
            if(item.m_hasColorSet)
               col = item.Color;
            textcol = item.TextColor;
            subItems = item.Children;
            showSubItems = item.ShowChildren;
            // Targets are duplicated so that editing them here leaves the inherited item's targets
            // as they were.
            targets = item.Targets.Select(t => t.Duplicate()).ToList();
            units = item.Units;
            preunits = item.PreUnits;
            decimals = item.Digits;
            inName = item.ShowValueInName;
            hideGeo = item.NoDrawGuids;
            meshTransparencyOverride = item.MeshTransparencyOverride ?? -1;
            showChildGeos = item.PreviewNestedGeometriesDepth;
            associatedGeo = item.AssociatedGeometry;
            pinnedPreview = (int)item.PinnedPreview;
            preferredBakeLayer = item.PreferredBakeLayer;
         }

         // Each local is passed by ref after its default or inherited value is set, so any value
         // the helper does not replace keeps that earlier value.
         GhDataAccessHelper.FetchPassThrough(DA, this, "Name", ref name);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_Description", ref desc);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_Value", ref val);

         GhDataAccessHelper.FetchPassThrough(DA, this, "_MinValue", ref minValue);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_MaxValue", ref maxValue);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_Color", ref col);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_TextColor", ref textcol);

         GhDataAccessHelper.FetchListPassThrough(DA, this, "_Sub items", ref subItems);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_Show sub", ref showSubItems);

         GhDataAccessHelper.FetchListPassThrough(DA, this, "_Targets", ref targets);
         GhDataAccessHelper.FetchListPassThrough(DA, this, "_HideGeo", ref hideGeo);

         GhDataAccessHelper.FetchPassThrough(DA, this, "_units", ref units);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_preUnits", ref preunits);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_decimals", ref decimals);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_showValues", ref inName);

         GhDataAccessHelper.FetchPassThrough(DA, this, "_Mesh Transparency", ref meshTransparencyOverride);
         GhDataAccessHelper.FetchPassThrough(DA, this, "_Show Child Geometries", ref showChildGeos);

         GhDataAccessHelper.FetchListPassThrough(DA, this, "_Associated Geo", ref associatedGeo);

         GhDataAccessHelper.FetchPassThrough(DA, this, "_pinPreview", ref pinnedPreview);

         GhDataAccessHelper.FetchPassThrough(DA, this, "_Prefered Bake Layer", ref preferredBakeLayer);


         // check for duplicates, set warning if any
         var allChildren = new HashSet<DashboardItem>();
         var duplicates = new List<string>();
         // Each non-null child is checked, and so is each descendant returned by GetAll, against
         // one set using DashboardItem's equality. Example: the same item wired into _Sub items
         // twice fails Add the second time and is listed as "Parent -> Name".
         foreach(var child in subItems)
         {
            if(child != null)
            {
               if(!allChildren.Add(child))
               {
                  duplicates.Add($"{child.Parent?.Name} -> {child.Name}");
               }
               foreach(var child2 in child.GetAll())
               {
                  if(child2 != null)
                  if(!allChildren.Add(child2))
                  {
                     duplicates.Add($"{child.Parent?.Name} -> {child.Name}-> {child2.Name}");
                  }
               }
            }
         }

         if(duplicates.Count > 0)
         {
            // Only the first ten repeated paths are listed in the warning; the item is still
            // built.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Items:\n- \"{string.Join("\"\n- \"", duplicates.Take(10))}\"\nAlready exists in the table. It seems that you added the same item twice.\nThis can cause trouble in summing numbers and also the mouse-over part of the dashboard.");
         }

         // clean nulls again
         subItems = subItems.Where(c => c != null).ToList();


         // if empty, fallback to old value
         if(inheritItem != null && val == -1337)
         {
            val = inheritItem.Value;
         }

         if(val == -1337)
            val = 0;

         var associatedGeoIds = associatedGeo.Where(g => g != null).Select(g => g.ReferenceID).ToList();

         // A mesh transparency of -1 means no override and is passed as null; any other value is
         // passed through.
         var res = new DashboardItem(name, desc, minValue, maxValue, val, true, col, textcol, 0, null, null, null, null, null, meshTransparencyOverride == -1 ? null : meshTransparencyOverride, associatedGeo)
         {
            Targets = targets,
            ShowChildren = showSubItems,
            Units = units,
            PreUnits = preunits,
            Digits = decimals,
            RhinoGuids = associatedGeoIds,
            Component = this,
            ShowValueInName = inName,
            PreviewNestedGeometriesDepth = showChildGeos,
            PinnedPreview = (DashboardItem.PinPreviewMode)pinnedPreview,
            PreferredBakeLayer = preferredBakeLayer ?? "Dashboard_Outputs::DashboardItems",
            NoDrawGuids = hideGeo,
         };

         if(inheritItem != null)
         {
            // With an inherited item, the result is rebuilt from the constructed item plus the
            // values gathered above. The assignments after it put the component's own settings
            // back on the returned item.
            res = DashboardItem.FromAnother(res, name, desc, minValue, maxValue, val, null, col, textcol, 0, null, associatedGeo, null, true, meshTransparencyOverride == -1 ? null : meshTransparencyOverride, null, null, null, preunits);

            if(hideGeo != null)
               res.NoDrawGuids = hideGeo;

            res.Component = this;
            res.ShowValueInName = inName;

            res.PreviewNestedGeometriesDepth = showChildGeos;
            // Unlike the constructor path, this can store a null or empty layer; the check below
            // then replaces it with "Dashboard_Outputs::DashboardItems".
            res.PreferredBakeLayer = preferredBakeLayer;
         }


         if(string.IsNullOrEmpty(res.PreferredBakeLayer))
         {
            res.PreferredBakeLayer = "Dashboard_Outputs::DashboardItems";
         }

         // overrule children
         res.Children.AddRange(subItems);
         // Each child's Parent now points to this item, so later duplicate warnings name this item
         // as the parent.
         foreach(var child in subItems)
         {
            child.Parent = res;
         }

         // Output
         int index = Params.IndexOfOutputParam("DashboardItem");
         // The item is written only when an output named "DashboardItem" exists;
         // IndexOfOutputParam returns -1 otherwise.
         if(index >= 0)
         {
            DashboardItem.FromAnother(res, "", "", null, null, null, null, null, null, null, null, null, null, true);

            DA.SetData(index, res);
         }

         // Pairs an output name with a DashboardItem property name read by reflection. Each field
         // must name a public property, or GetProperty returns null and the GetValue call throws.
         var oParams = new List<(string name, string field)>() {
         ("Name", "Name"),
         ("_Description", "Description"),
         ("_Value", "ValueFormatted"),
         ("_MinValue", "MinValue"),
         ("_MaxValue", "MaxValue"),
         ("_Color", "Color"),
         ("_TextColor", "TextColor"),
         ("_units", "Units"),
         ("_preUnits", "PreUnits"),
         ("_decimals", "Digits"),
         ("_showValues", "ShowValueInName"),
         ("_Mesh Transparency", "MeshTransparencyOverride"),
         ("_Show Child Geometries", "PreviewNestedGeometriesDepth"),
         ("_pinPreview", "PinnedPreview"),
         ("_Prefered Bake Layer", "PreferredBakeLayer"),
         ("_Show sub", "ShowChildren"),
         ("_Targets", "Targets"),
         ("_Sub items", "Children"),
         ("_Associated Geo", "AssociatedGeometry"),
         ("_HideGeo", "NoDrawGuids"),
      };

         foreach(var p in oParams)
         {
            index = Params.IndexOfOutputParam(p.name);
            if(index >= 0)
            {
               var val2 = res.GetType().GetProperty(p.field).GetValue(res);

               // Enum properties such as PinnedPreview are sent as integers, matching the integer
               // codes the _pinPreview input accepts.
               if(val2 is Enum)
               {
                  val2 = (int)val2;
               }

               // use a new item
               if(val2 is System.Collections.IList l)
               {
                  // Non-empty lists of items are sent as copies with an empty name and description
                  // and null guids, so downstream components do not receive this item's own
                  // children. An empty list takes the else branch and is sent as is.
                  if(l.Count > 0 && l[0] is DashboardItem)
                  {
                     var list = l.Cast<DashboardItem>().Select(d => DashboardItem.FromAnother(d, guids: null, name: "", description: "")).ToList();
                     DA.SetDataList(index, list);
                  }
                  else
                  {
                     DA.SetDataList(index, l);
                  }
               }
               else
               {
                  DA.SetData(index, val2);
               }
            }
         }


         // The item is stored after its outputs are set; an item from an iteration that threw
         // before this line is not exported.
         allItems.Add(res);

         // A single item shows "name: formatted value units" on the component. Later iterations
         // show the count, for example "5 items".
         if(RunCount <= 1)
         {
            Message = $"{res.Name}: {res.ValueFormatted} {res.Units}";
         }
         else
         {
            Message = $"{RunCount} items";
         }

      }
      protected override System.Drawing.Bitmap Icon => Resources.Icons.DashboardItem;
      /// <summary>
      /// The public guid is derived from InternalGuid. Grasshopper uses ComponentGuid to find this
      /// component in saved files, so changing the literal breaks existing definitions.
      /// </summary>
      public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);
      public Guid InternalGuid => new Guid(@"92daabdf-2fc9-4b79-8c11-b58263fa5a19");

      public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
      {
         var exportIt = new System.Windows.Forms.ToolStripMenuItem("Export Data...");
         // The handler reads the allItems field when clicked, so it exports the items of the
         // latest solution rather than those present when the menu was built.
         exportIt.Click += (s, ev) =>
          {
             DashboardExport.ExportDashboardItemDialog(allItems);
          };
         exportIt.Image = Resources.Icons.Save;
         menu.Items.Add(exportIt);

         GH_DashboardComponent.AddExampleToMenu(menu);

         base.AppendAdditionalMenuItems(menu);
      }
   }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.ContextMenuHelper;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;
using Rhino;
using Rhino.Display;
using Application = Eto.Forms.Application;
using Color = System.Drawing.Color;
using Document = Grasshopper.Kernel.GH_Document;
using Label = Eto.Forms.Label;
using Point = System.Drawing.Point;
using Rhino.UI;
using Rhino.Geometry;
using Eto.Forms;
using Grasshopper;
using Grasshopper.Kernel.Types;
using System.Drawing;
using System.Windows.Forms;

namespace RENLAVIA.Dashboards.Components;

/// <summary>
/// This is the simplest RENLAVIA component. Inputs are a list of dashboard items => then displayed on your viewport.
/// Use the dashboard item components to define the dashboarditems! yeah.
/// </summary>
public class GH_Dashboard_Show : GH_DashboardComponent, IGH_VariableParameterComponent, IGH_Dashboard_Show
{

  #region Instance & Constructor
  private bool _readWasCalled;
  /// <summary>
  /// Last Eto window layout, saved by Write; null means no layout to restore.
  /// </summary>
  private Point? _savedLocation;
  private Eto.Drawing.Size? _savedSize;

  private bool enable;
  public Dashboard dashboard;
  /// <summary>
  /// Set from the context menu; it takes precedence over the _X/_Y inputs and the properties.
  /// </summary>
  private Point? anchorOverride;
  private DashboardProperties dashboardProperties;
  public Dashboard.DrawChannel DrawChannel { get; set; }
  public Dashboard.DrawChannel DrawChannel3d { get; set; }
  public Dashboard.LogoDisplay LogoDisplay { get; set; }
  private int? x;
  private int? y;
  /// <summary>
  /// New components start in Eto mode; Read falls back to Viewport when a file has no DrawMode key.
  /// </summary>
  private DashboardDrawMode _drawMode = DashboardDrawMode.Eto;
  private DashboardWindowSettings _windowSettings = new DashboardWindowSettings();
  private readonly List<DashboardItem> items = new List<DashboardItem>(8);
  public GH_Dashboard_Show() : base("Dashboard Show", "Dashboard Show", "Show the dashboards!", ConfigCorePublic.Subcategories.Dashboard, ColorScheme.Complementary, "")
  {
  }
  #endregion

  public override GH_Exposure Exposure => GH_Exposure.primary;

  protected override void RegisterInputParams(GH_InputParamManager pManager)
  {
    var itemsIndex = pManager.AddParameter(new GH_DashboardItemParam(), "Items", "Items", "Items", GH_ParamAccess.list);
    // Flatten merges all branches into one list of items.
    pManager[itemsIndex].DataMapping = GH_DataMapping.Flatten;
    pManager[itemsIndex].Optional = true;

    var propertiesIndex = pManager.AddGenericParameter("_Properties", "_Props", "Properties from a properties component", GH_ParamAccess.item);
    pManager[propertiesIndex].Optional = true;

    var enableIndex = pManager.AddBooleanParameter("_Enable", "_Enable", "Enable", GH_ParamAccess.item, true);
    pManager[enableIndex].Optional = true;
  }

  protected override void RegisterOutputParams(GH_OutputParamManager pManager)
  {
    // yeah nothing to come out
  }

  /// <summary>
  /// LINK builds default to the static logo only when no logo was chosen or read.
  /// </summary>
  public override void AddedToDocument(Document document)
  {
    // set logo placement settings (LINK only)
    if (ConfigCorePublic.IsLINK() && LogoDisplay == Dashboard.LogoDisplay.Unset)
    {
      LogoDisplay = Dashboard.LogoDisplay.UseLINKStaticVariant;
    }

    dashboard = new Dashboard(this, null)
    {
      Logo = LogoDisplay
    };
    
    base.AddedToDocument(document);
  }

  protected override void BeforeSolveInstance()
  {
    // BeforeSolveInstance runs each solution, so removing before adding keeps one DrawForeground
    // handler.
    if (_drawMode == DashboardDrawMode.Viewport)
    {      
      DisplayPipeline.DrawForeground -= DrawForeground;
      DisplayPipeline.DrawForeground += DrawForeground;            
    }
    else
    {
      DisplayPipeline.DrawForeground -= DrawForeground;

      // cleanup if hidden
      if (Hidden || Locked)
      {
        // A hidden or locked component drops its Eto window; SolveEto then returns early and does
        // not recreate it.
        EtoDashboardRegistry.Remove(InstanceGuid);
      }
    }
  }

  protected override void SolveInstance(IGH_DataAccess DA)
  {
    // These returns happen before items is cleared, so the export menu still sees the previous
    // list.
    if (RunningHeadless) return;
    if (RhinoDoc.ActiveDoc == null) return;

    // keep the floating window visibility in sync with the component state
    if (_drawMode == DashboardDrawMode.Eto && EtoDashboardRegistry.TryGet(InstanceGuid, out var etoWin))
    {
      bool shouldShow = !Hidden && !Locked;
      // Window visibility is set on the Eto UI thread.
      Application.Instance.AsyncInvoke(() =>
      {
        etoWin.Visible = shouldShow;
      });
    }

    // Removed first so repeated solves keep a single undo handler.
    Instances.ActiveCanvas.Document.UndoStateChanged -= Document_UndoStateChanged;
    Instances.ActiveCanvas.Document.UndoStateChanged += Document_UndoStateChanged;

    items.Clear();
    DA.GetDataList(0, items);

    // A fresh instance each solve; with the input empty the defaults apply.
    dashboardProperties = new DashboardProperties();
    DA.GetData(1, ref dashboardProperties);

    enable = true;
    // The input default is true, so an unconnected _Enable shows the dashboard.
    DA.GetData("_Enable", ref enable);

    // if eto, uses another solve..
    if (_drawMode == DashboardDrawMode.Eto)
    {
      SolveEto(DA, items, dashboardProperties, enable);
      SetMessage();
      return;
    }


        //what about x=0 and y=0 this could happen and be cool! so use these..
    int def_x = -1;
    int def_y = -1;

    // _X and _Y exist only after being added through the variable parameter menu.
    if (Params.Input.Any(p => p.Name == "_X"))
      x = GhDataAccessHelper.Fetch<int>(DA, this, "_X");
    else
      x = null;

    if (Params.Input.Any(p => p.Name == "_Y"))
      y = GhDataAccessHelper.Fetch<int>(DA, this, "_Y");
    else
      y = null;

    // Update dashboard with everything
    if (enable && items != null && items.Count > 0)
    {
      dashboard.Enabled = true; // always update and recalc the dashboard
      dashboard.SuppressViewportChrome = false;
      dashboard.Items = items;

      // Reset to default, important to set AFTER the items, because they update the "owner" component references
      dashboard.FontDescription = dashboard.FontDescriptionDefault;
      dashboard.FontBar = dashboard.FontBarDefault;

      dashboard.ImportProperties(dashboardProperties);
      dashboard.SetOwnerOnItems();

      if (dashboard.MouseCallback != null) { dashboard.MouseCallback.Enabled = true; }  // needs to be on for button (or slider) interaction          
    }
    else
    {
      dashboard.Enabled = false;
      if (dashboard.MouseCallback != null) { dashboard.MouseCallback.Enabled = false; }
    }

    // anchor overriden through context menu?
    if (anchorOverride != null)
    {
      dashboard.X = anchorOverride.Value.X;
      dashboard.Y = anchorOverride.Value.Y;
    }
    else
    {

      // Override the anchor point because X or Y values have been plugged in
      // wordarounds for setting, but not to have it applied!
      if (x != null) { if (x >= 0) dashboard.X = dashboardProperties.X = x.GetValueOrDefault(def_x); }
      if (y != null) { if (y >= 0) dashboard.Y = dashboardProperties.Y = y.GetValueOrDefault(def_y); }
    }

    dashboard.Logo = LogoDisplay;

    // display settings for drawer position
    switch (DrawChannel)
    {
      // Auto uses the overlay channel unless some valid associated mesh has vertex colors.
      case Dashboard.DrawChannel.Auto:

        dashboard.UseOverlayChannel = true;
        {
          foreach (var it in dashboard.GetFlattenedItemList().Where(it => it?.AssociatedGeometry?.Any() == true))
          {
            foreach (var it2 in it.AssociatedGeometry)
            {
              if (it2 is GH_Mesh m && m.IsValid)
              {
                var vertexColors = m.Value.VertexColors;
                // if there is only one transparent vertex color, it means we get the colors from the canvas. So no need for the overlay
                if (vertexColors != null && vertexColors.Any())
                {
                  dashboard.UseOverlayChannel = false;
                  break;
                }
              }
            }
            // The inner break only leaves the geometry loop; this one stops the item loop too.
            if (dashboard.UseOverlayChannel == false)
            {
              break; // Break out of outer loop
            }
          }
        }
        break;

      case Dashboard.DrawChannel.Overlay:
        dashboard.UseOverlayChannel = true;
        break;

      case Dashboard.DrawChannel.Foreground:
        dashboard.UseOverlayChannel = false;
        break;
    }

    switch (DrawChannel3d)
    {
      case Dashboard.DrawChannel.Auto:

            dashboard.UseOverlayChannel3d = true;

            foreach (var it in dashboard.GetFlattenedItemList().Where(it => it?.AssociatedGeometry?.Any() == true))
            {
                foreach (var it2 in it.AssociatedGeometry)
                {
                    if (it2 is GH_Mesh m && m.IsValid)
                    {
                        var vertexColors = m.Value.VertexColors;
                        // if there is only one transparent vertex color, it means we get the colors from the canvas. So no need for the overlay
                        if (vertexColors != null && vertexColors.Any())
                        {
                            dashboard.UseOverlayChannel3d = false;
                            break;
                        }
                    }
                }
                if (dashboard.UseOverlayChannel3d == false)
                {
                    break; // Break out of outer loop
                }
            }
        break;

      case Dashboard.DrawChannel.Overlay:
        dashboard.UseOverlayChannel3d = true;
        break;

      case Dashboard.DrawChannel.Foreground:
        dashboard.UseOverlayChannel3d = false;
        break;
    }

    SetMessage();
  }

  /// <summary>
  /// Shows the items in a floating Eto window keyed by InstanceGuid; disabled or empty input
  /// removes the window.
  /// </summary>
  private void SolveEto(IGH_DataAccess DA, List<DashboardItem> solvedItems, DashboardProperties props, bool enabled)
  {
    if (Hidden || Locked) return;
        // filter null items coming from Bake or Export components (data enrichment nulls)
        var etoItems = solvedItems
            .Where(i => i is not null)
            .ToList();


        props ??= new DashboardProperties();

    if (!enabled || etoItems.Count == 0)
    {
      EtoDashboardRegistry.Remove(InstanceGuid);
      return;
    }

    // Checked before GetOrCreate so the shown event fires only when a window is created.
    var isNewWindow = !EtoDashboardRegistry.TryGet(InstanceGuid, out _);

    // Capture saved location for closure
    var capturedSavedLocation = _savedLocation;
    var capturedSavedSize = _savedSize;

    // get or create window keyed by this component instance
    var window = EtoDashboardRegistry.GetOrCreate(InstanceGuid, () =>
    {
      var w = new DashboardFloatingWindow(etoItems, props);

      // Update the dashboard item owner
      dashboard.Items = etoItems;
      dashboard.UseOverlayChannel3d = null;
      dashboard.Enabled = true;

      // Disable embedded background drawing (viewport picture frame)
      // so the Eto window exclusively handles chrome rendering,
      // preventing double-drawing of the logo / settings areas.
      dashboard.SuppressViewportChrome = true;

      w.OwnerDashboard = dashboard;
      w.LogoMode = LogoDisplay;

      // wire redraw callback so chart rotation repaints viewport
      w.RedrawViewports = () => RhinoDoc.ActiveDoc?.Views?.Redraw();

      // Restore last window layout (only if window found on visible screen)
      if (capturedSavedLocation.HasValue && capturedSavedSize.HasValue)
      {
        var loc = capturedSavedLocation.Value;
        var sz = capturedSavedSize.Value;
        var screen = Eto.Forms.Screen.FromRectangle(
          new Eto.Drawing.RectangleF(loc.X, loc.Y, sz.Width, sz.Height));
        var area = screen?.WorkingArea
                   ?? Eto.Forms.Screen.PrimaryScreen.WorkingArea;

        // The point 100 px inside the saved top-left corner must lie in the working area, e.g. a
        // window saved at x 1900 on a screen 1920 wide fails this and is moved to the top-left
        // corner plus (10, 30).
        if (area.Contains(new Eto.Drawing.PointF(loc.X + 100, loc.Y + 100)))
        {
          w.Location = new Eto.Drawing.Point(loc.X, loc.Y);
          w.Size = sz;
          w.RefreshDashboard(); // the height its items take, to tell a height cut by the gizmo from the full one
          // A saved height below the content height means the window was cut, so that height is
          // kept as the available height.
          if (sz.Height < w.Size.Height) w.AvailableHeight = sz.Height;
        }
        else
        {
          // Saved position is off-screen, move to primary screen top-left
          w.Location = new Eto.Drawing.Point((int)area.Left + 10, (int)area.Top + 30);
        }
      }
      else
      {
        // initial position in Rhino window / primary screen
        var rhinoView = RhinoDoc.ActiveDoc?.Views?.ActiveView;
        if (rhinoView is not null)
        {
          // Opens 10 px right and 30 px down from the active view's client corner.
          var sp = rhinoView.ClientToScreen(new Point(10, 30));
          w.Location = new Eto.Drawing.Point(sp.X, sp.Y);
        }
        else
        {
          var r = Eto.Forms.Screen.PrimaryScreen.WorkingArea;
          w.Location = new Eto.Drawing.Point((int)r.Left + 10, (int)r.Top + 30);
        }
      }

      // Persist window position/size on move/resize
      w.LocationChanged += (_, _) =>
      {
        _savedLocation = new Point(w.Location.X, w.Location.Y);
      };
      w.SizeChanged += (_, _) =>
      {
        _savedSize = w.Size;
      };

      // when user closes the window, hide the instance so GH reflects closed state
      w.Closed += (_, __) =>
      {
        // marshal back into Eto UI thread and deselect the instance so the window is not topmost
        Eto.Forms.Application.Instance.AsyncInvoke(() =>
        {
          // Closing the window hides the component and queues a new solution; a failure while
          // scheduling it is ignored.
          if (Attributes != null) Attributes.Selected = false;
          this.Hidden = true;
          this.OnDisplayExpired(true);

          // schedule a solution on the Grasshopper thread to update state (non-blocking)
          try
          {
            var doc = Grasshopper.Instances.ActiveCanvas?.Document;
            doc?.NewSolution(false);
          }
          catch
          {
            // ignore
          }
        });
      };

      return w;
    });

    window.UpdateWindowSettings(_windowSettings);

        // update instance with latest data/props
        var capturedProps = props;
        var capturedItems = etoItems;

        // update UI on thread
        Application.Instance.AsyncInvoke(() =>
        {
            // Data captured before queueing is applied on the Eto UI thread, showing the window
            // again if it was hidden.
            window.SetProperties(capturedProps);
            window.SetItems(capturedItems);
            if (!window.Visible)
                window.Show(); // show non-modal
        });

    // The factory runs only for a new window, so an existing window's dashboard is updated here.
    dashboard.Items = etoItems;
    dashboard.Enabled = true;
    dashboard.SuppressViewportChrome = true;

    if (isNewWindow)
    {
      DashboardEvents.RaiseEtoDashboardShown(etoItems.Count, props.Scale, props.Width);
    }
  }

  //I considered doing this by settings Dashboard.Visible = true/false, but apparently not all GH_Components are a IGH_Hideable (which is a shame)
  public override void DrawViewportMeshes(IGH_PreviewArgs args)
  {
    // Runs on each preview pass, turning the viewport dashboard back on while visible with items.
    if (_drawMode == DashboardDrawMode.Viewport && dashboard != null && enable && !Hidden && !Locked && items.Count > 0)
    {
      dashboard.Enabled = true;
      dashboard.conduit.Enabled = true;
      dashboard.MouseCallback.Enabled = true;
    }

    base.DrawViewportMeshes(args);
  }

  /// <summary>
  /// Keeps the conduit on while the dashboard is enabled and visible, and switches it off
  /// otherwise.
  /// </summary>
  private void DrawForeground(object sender, DrawEventArgs e)
  {
    if (dashboard != null && dashboard.Enabled && !Hidden && !Locked)
    {
      dashboard.MouseCallback.Enabled = true;
      dashboard.conduit.Enabled = true;
      return;
    }

    if (dashboard != null)
    {
      dashboard.Enabled = false;
      dashboard.conduit.Enabled = false;
    }
  }

  #region menuItems

  private void SetDrawMode(DashboardDrawMode mode)
  {
    // Reselecting the current mode changes nothing and does not expire.
    if (mode == _drawMode) return;

    // Clean up old mode
    if (_drawMode == DashboardDrawMode.Viewport)
    {
      // Viewport was used: disable dashboard and unsubscribe draw event.
      if (dashboard != null)
      {
        dashboard.Enabled = false;
        // Keeps the viewport dashboard from drawing its chrome once Eto mode owns it.
        dashboard.SuppressViewportChrome = true; // don't steal chrome
        dashboard.conduit.Enabled = false;
        if (dashboard.MouseCallback != null)
        {
          dashboard.MouseCallback.Enabled = false;
        }
      }

      DisplayPipeline.DrawForeground -= DrawForeground;
      RhinoDoc.ActiveDoc?.Views?.Redraw();
    }
    else
    {
        // Eto was used: hide the floating window.
        if (EtoDashboardRegistry.TryGet(InstanceGuid, out var win))
      {
        if (win.OwnerDashboard != null)
          win.OwnerDashboard.Enabled = false;
        Application.Instance.AsyncInvoke(() =>
          win.Visible = false);
      }
    }

    // Assigned after cleanup, which branches on the old mode.
    _drawMode = mode;
    // Force re-solve so the new mode gets applied
    ExpireSolution(true);
  }

  public override bool Write(GH_IWriter writer)
  {
    writer.SetInt32("DrawMode", (int)_drawMode);
    // The anchor is stored as a flag plus coordinates, with 0,0 written when none is set.
    writer.SetBoolean("OverrideAnchor", anchorOverride.HasValue);
    writer.SetInt32("OverrideAnchorX", anchorOverride?.X ?? 0);
    writer.SetInt32("OverrideAnchorY", anchorOverride?.Y ?? 0);
    writer.SetInt32("Logo", (int)LogoDisplay);
    writer.SetInt32("_DrawChannel", (int)DrawChannel);
    writer.SetInt32("_DrawChannel3d", (int)DrawChannel3d);

    // Save Eto window position/size
    if (EtoDashboardRegistry.TryGet(InstanceGuid, out var etoWin))
    {
      _savedLocation = new Point(etoWin.Location.X, etoWin.Location.Y);
      _savedSize = etoWin.Size;
    }
    if (_savedLocation != null)
    {
      writer.SetInt32("WinX", _savedLocation.Value.X);
      writer.SetInt32("WinY", _savedLocation.Value.Y);
    }
    if (_savedSize != null)
    {
      writer.SetInt32("WinWidth", _savedSize.Value.Width);
      writer.SetInt32("WinHeight", _savedSize.Value.Height);
    }

    // Save window settings no matter the mode (viewport or eto)
    _windowSettings.Write(writer);

    return base.Write(writer);
  }

  public override bool Read(GH_IReader reader)
  {
    _readWasCalled = true;
    if (reader.ItemExists("DrawMode"))
      _drawMode = (DashboardDrawMode)reader.GetInt32("DrawMode");
    else
      _drawMode = DashboardDrawMode.Viewport; // backward compat

    // Coordinates missing from the file default to 0 when the flag is set.
    var overrideValue = false;
    reader.TryGetBoolean("OverrideAnchor", ref overrideValue);
    if (overrideValue)
    {
      var x = 0;
      var y = 0;

      reader.TryGetInt32("OverrideAnchorX", ref x);
      reader.TryGetInt32("OverrideAnchorY", ref y);

      anchorOverride = new Point(x, y);
    }
    else
    {
      anchorOverride = null;
    }

    int logoIdx = 0;
    if (reader.TryGetInt32("Logo", ref logoIdx))
      LogoDisplay = (Dashboard.LogoDisplay)logoIdx;

    int drawChannelIdx = 0;
    if (reader.TryGetInt32("_DrawChannel", ref drawChannelIdx))
      DrawChannel = (Dashboard.DrawChannel)drawChannelIdx;

    int drawChannel3dIdx = 0;
    if (reader.TryGetInt32("_DrawChannel3d", ref drawChannel3dIdx))
      DrawChannel3d = (Dashboard.DrawChannel)drawChannel3dIdx;

    int posX = 0, posY = 0;
    // Both keys must exist, otherwise no layout is restored.
    if (reader.ItemExists("WinX") && reader.ItemExists("WinY"))
    {
      reader.TryGetInt32("WinX", ref posX);
      reader.TryGetInt32("WinY", ref posY);
      _savedLocation = new Point(posX, posY);
    }
    else
    {
      _savedLocation = null;
    }

    int sizeW = 0, sizeH = 0;
    if (reader.ItemExists("WinWidth") && reader.ItemExists("WinHeight"))
    {
      reader.TryGetInt32("WinWidth", ref sizeW);
      reader.TryGetInt32("WinHeight", ref sizeH);
      _savedSize = new Eto.Drawing.Size(sizeW, sizeH);
    }
    else
    {
      _savedSize = null;
    }

    _windowSettings.Read(reader);

    return base.Read(reader);
  }

  public override void RemovedFromDocument(Document document)
  {
    base.RemovedFromDocument(document);
    if (Instances.ActiveCanvas?.Document != null)
    {
      Instances.ActiveCanvas.Document.UndoStateChanged -= Document_UndoStateChanged;
    }
    if (dashboard != null)
    {
      dashboard.conduit.Enabled = false;
      if (dashboard.MouseCallback != null)
      {
        dashboard.MouseCallback.Enabled = false;
      }
    }
    // AddedToDocument builds a new dashboard, so the old one is only disabled here.
    dashboard = null;
    DisplayPipeline.DrawForeground -= DrawForeground;

    // Clean up Eto window
    if (EtoDashboardRegistry.TryGet(InstanceGuid, out var win))
    {
      if (win.OwnerDashboard != null) win.OwnerDashboard.Enabled = false;
    }
    EtoDashboardRegistry.Remove(InstanceGuid);
  }

  public override void DocumentContextChanged(Document document, GH_DocumentContext context)
  {
    // Eto mode: handle hide/show via window visibility
    if (_drawMode == DashboardDrawMode.Eto)
    {
      // In Eto mode Lock only hides the window; Loaded drops it, and the next solve creates a new
      // one.
      switch (context)
      {
        case GH_DocumentContext.Lock:
          // Document locked → hide the window
          if (EtoDashboardRegistry.TryGet(InstanceGuid, out var win))
            Application.Instance.AsyncInvoke(() => win.Visible = false);
          break;

        case GH_DocumentContext.Loaded:
          // Document loaded → drop the window
          EtoDashboardRegistry.Remove(InstanceGuid);
          break;
      }
    }
    else // Viewport mode: original logic
    {
      // Hide item preview on baking
      if (RhinoDoc.ActiveDoc != null && dashboard != null)
      {
        // Every context change switches the viewport dashboard off; only Unloaded turns it back on
        // below.
        dashboard.conduit.Enabled = false;
        dashboard.Enabled = false;
        DisplayPipeline.DrawForeground -= DrawForeground;

        if (Instances.ActiveCanvas?.Document != null)
        {
          Instances.ActiveCanvas.Document.UndoStateChanged -= Document_UndoStateChanged;
          Instances.ActiveCanvas.Document.UndoStateChanged += Document_UndoStateChanged; // instances doesnt run on reload
        }

        // Restore dashboard visibility when the document gets unloaded
        if (context == GH_DocumentContext.Unloaded)
        {
          DisplayPipeline.DrawForeground += DrawForeground;
          
          dashboard.conduit.Enabled = true;
          dashboard.Enabled = true;
        }
      }
    }
    base.DocumentContextChanged(document, context);
  }

  /// <summary>
  /// After undo the viewport dashboard follows the Hidden and Locked state; a redraw is requested
  /// only when the enabled state changed.
  /// </summary>
  private void Document_UndoStateChanged(object sender, GH_DocUndoEventArgs e)
  {
    if (_drawMode == DashboardDrawMode.Eto) return; // Eto windows handle their own state

    if (dashboard != null && !Hidden && !Locked)
    {
      var wasEnabledBeforeUndo = dashboard.Enabled; // remeber state
        
      dashboard.Enabled = true;
      dashboard.MouseCallback.Enabled = true;
      dashboard.conduit.Enabled = true;
      if (!wasEnabledBeforeUndo)
      {
        // invoke redraw to make it show
        Instances.ActiveCanvas.Refresh();  // Grasshopper canvas
        RhinoDoc.ActiveDoc.Views.ActiveView?.Redraw();
      }
    }
    else if (dashboard != null)
    {
      var wasEnabledBeforeUndo = dashboard.Enabled; // do it here to tigger update on RhinoView for hiding!
      dashboard.MouseCallback.Enabled = false;
      dashboard.Enabled = false;
      dashboard.conduit.Enabled = false;
      if (wasEnabledBeforeUndo)
      {
        // user undo command: but if GH10 does the hiding, Rhinoview update ui thread stuff
        RhinoApp.InvokeOnUiThread(new Action(() =>
        {
          Instances.ActiveCanvas.Refresh();  // Grasshopper canvas
          RhinoDoc.ActiveDoc?.Views.ActiveView?.Redraw(); // Rhino viewport needed!
        }));
      }
    }
  }

  public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
  {
    // DRAW MODE
    var drawModeWithLabel = new ToolStripComboBoxWithLabel("Draw Mode:", new[] { "Viewport", "Eto floating" }, OnDrawModeChange, (int)_drawMode);
    // Puts the combobox 7 px right of its label and leaves a 5 px margin on the right.
    drawModeWithLabel.ComboboxControl.Control.Left = drawModeWithLabel.ComboboxControl.Label.Right + 7;
    drawModeWithLabel.ComboboxControl.Control.Width = drawModeWithLabel.ComboboxControl.Width - drawModeWithLabel.ComboboxControl.Control.Left - 5;
    menu.Items.Add(drawModeWithLabel);

    // Separator
    Menu_AppendSeparator(menu);

    // LOGO settings
    if (ConfigCorePublic.IsLINK())
    {
      // Menu index is LogoDisplay minus 1, clamped at 0; OnLogoChange adds 1 back, e.g. "White" at
      // index 1 is stored as value 2.
      var logoWithLabel = new ToolStripComboBoxWithLabel("Show Logo:", new[] { "None", "White", "Black" }, OnLogoChange, Math.Max(0, (int)LogoDisplay - 1));
      logoWithLabel.ComboboxControl.Control.Left = logoWithLabel.ComboboxControl.Label.Right + 7;
      logoWithLabel.ComboboxControl.Control.Width = logoWithLabel.ComboboxControl.Width - logoWithLabel.ComboboxControl.Control.Left - 5;
      menu.Items.Add(logoWithLabel);
    }
    // Separator
    Menu_AppendSeparator(menu);

    // (X,Y) POSITION - overlay channel (viewport mode only)
    if (_drawMode == DashboardDrawMode.Viewport)
    {
      const string setAnchorText = "Set anchor point on screen";
      var setAnchorItem = Menu_AppendItem(menu, $"> {setAnchorText}", QueryPoint);
      setAnchorItem.Image = Resources.Icons.Place; // icon is better

      if (anchorOverride != null)
      {
        Menu_AppendItem(menu, "- Reset anchor", ResetPoint, anchorOverride != null);
      }
      if (HasOtherDashboards())
      {
        var turnOff = Menu_AppendItem(menu, "Hide all other dashboards", TurnOffOtherDashboards);
        turnOff.ToolTipText = "selects and hides all other dashboard items on your canvas";
      }

      // Draw Channel combobox
      var drawWithLabel = new ToolStripComboBoxWithLabel("Draw Channel:", new[] { "Auto(Default)", "Overlay", "Foreground" }, OnOverlayChange, (int)DrawChannel);
      drawWithLabel.ComboboxControl.Control.Left = drawWithLabel.ComboboxControl.Label.Right + 7;
      drawWithLabel.ComboboxControl.Control.Width = drawWithLabel.ComboboxControl.Width - drawWithLabel.ComboboxControl.Control.Left - 5;
      menu.Items.Add(drawWithLabel);

      var draw3dWithLabel = new ToolStripComboBoxWithLabel("Draw Channel3d:", new[] { "Auto(Default)", "Overlay", "Foreground" }, i => { DrawChannel3d = (Dashboard.DrawChannel)i; ExpireSolution(true); }, (int)DrawChannel3d);
      draw3dWithLabel.ComboboxControl.Control.Left = draw3dWithLabel.ComboboxControl.Label.Right + 7;
      draw3dWithLabel.ComboboxControl.Control.Width = draw3dWithLabel.ComboboxControl.Width - draw3dWithLabel.ComboboxControl.Control.Left - 5;
      menu.Items.Add(draw3dWithLabel);
      drawWithLabel.ToolTipText = "The overlay colors might correct (sometimes) the colors to have a better fit between 3d and 2d. It might differ based on your view settings which is better!";
    }
    else // Eto floating window position
    {
      Menu_AppendItem(menu, "Reset window position", (s, e) =>
      {
        _savedLocation = null;
        _savedSize = null;
        // Move the current window to the top-left of the active Rhino view
        if (EtoDashboardRegistry.TryGet(InstanceGuid, out var w))
        {
          Application.Instance.AsyncInvoke(() =>
          {
            var rhinoView = RhinoDoc.ActiveDoc?.Views?.ActiveView;
            if (rhinoView is not null)
            {
              var sp = rhinoView.ClientToScreen(new System.Drawing.Point(10, 30));
              w.Location = new Eto.Drawing.Point(sp.X, sp.Y);
            }
            else
            {
              var r = Eto.Forms.Screen.PrimaryScreen.WorkingArea;
              w.Location = new Eto.Drawing.Point((int)r.Left + 10, (int)r.Top + 30);
            }
          });
        }
      });

      Menu_AppendItem(menu, "Force re-show", (s, e) =>
      {
        if (EtoDashboardRegistry.TryGet(InstanceGuid, out var w))
        {
          Application.Instance.AsyncInvoke(() =>
          {
            if (!w.Visible) w.Show();
          });
        }
      });
    }

    // Export
    var exportItem = new ToolStripMenuItem("Export Data...")
    {
      ToolTipText = "Export for CSV, Json, XML etc",
    };
    exportItem.Click += ExportData_Click;
    exportItem.Image = Resources.Icons.Save;
    menu.Items.Add(exportItem);
    base.AppendAdditionalMenuItems(menu);
  }

  private void OnDrawModeChange(int index)
  {
    SetDrawMode((DashboardDrawMode)index);
  }

  public void OnOverlayChange(int index)
  {
    DrawChannel = (Dashboard.DrawChannel)index;
    // Index 0 is Auto, stored as null; viewports are redrawn only when the value actually changes.
    switch (index)
    {
      case 0:
        if (dashboard.UseOverlayChannel != null)
        {
          dashboard.UseOverlayChannel = null; // always try to use overlay, but only if colors are asigned for the geometry
          RhinoDoc.ActiveDoc.Views.Redraw(); // make sure to always refrssh the viewport, because in case there were states change which where null now
        }
        break;
      case 1:
        if (dashboard.UseOverlayChannel != true)
        {
          dashboard.UseOverlayChannel = true;
          RhinoDoc.ActiveDoc.Views.Redraw(); // make sure to always refrssh the viewport, because in case there were states change which where null now
        }
        break;
      default:
        if (dashboard.UseOverlayChannel != false)
        {
          dashboard.UseOverlayChannel = false;
          RhinoDoc.ActiveDoc.Views.Redraw(); // make sure to always refrssh the viewport, because in case there were states change which where null now
        }
        break;
    }
  }

  public void OnLogoChange(int index)
  {
    // 0 none, 1 white, 2 black
    LogoDisplay = (Dashboard.LogoDisplay)(index + 1);

    // Update Logo in viewport mode...
    if (dashboard != null)
    {
      dashboard.Logo = LogoDisplay;
    }
    if (EtoDashboardRegistry.TryGet(InstanceGuid, out var window))
    {
      window.LogoMode = LogoDisplay;
      window.RefreshDashboard();
    }

    RhinoDoc.ActiveDoc.Views.Redraw();
  }

  public bool HasOtherDashboards() => Instances.ActiveCanvas?.Document?.Objects
      .OfType<GH_Dashboard_Show>()
      .Where(o => !o.Locked && !o.Hidden && o != this)
      .Any() == true;

  public void TurnOffOtherDashboards(object sender, EventArgs e)
  {
      // unselect all the other instances
      foreach (var otherInstance in Instances.ActiveCanvas?.Document?.Objects)
    {
      otherInstance.Attributes.Selected = false;
    }

    var dashboards = Instances.ActiveCanvas?.Document?.Objects
      .OfType<GH_Dashboard_Show>()
      .Where(o => !o.Locked && !o.Hidden && o != this);

    if (dashboards == null) return;

    // hide and select the previous other instances
    foreach (var otherInstance in dashboards)
    {
      otherInstance.Hidden = true;
      otherInstance.Attributes.Selected = true;
    }

    // Update canvas
    Instances.ActiveCanvas.Refresh();
    RhinoDoc.ActiveDoc.Views.Redraw();
  }

  private void ResetPoint(object sender, EventArgs e)
  {
    anchorOverride = null;

    // go back into the original coords from the properties
    dashboard.X = dashboardProperties?.X ?? Dashboard.DefaultAnchor.X;
    dashboard.Y = dashboardProperties?.Y ?? Dashboard.DefaultAnchor.Y;

    SetMessage();
  }

  private void QueryPoint(object sender, EventArgs e)
  {
    // The override is stored only when SetAnchor reports that a point was picked.
    if (dashboard.SetAnchor())
    {
      // save the anchor override
      anchorOverride = new Point(dashboard.X, dashboard.Y);
    }

    SetMessage();
  }

  private void SetMessage()
  {
    if (_drawMode == DashboardDrawMode.Viewport)
    {
      Message = anchorOverride != null
        ? $"Anchor saved to {dashboard.X}, {dashboard.Y}"
        : $"Anchor inherited at {dashboard.X}, {dashboard.Y}";
    }
    else
    {
      Message = "Eto window";
    }

    Instances.ActiveCanvas.Refresh();
  }
  #endregion

  public bool CanInsertParameter(GH_ParameterSide side, int index)
  {
    // _X goes in at index 2 when there are 3 inputs, _Y at index 3 when there are 4, so _Enable
    // always stays last.
    return (side == GH_ParameterSide.Input && // only add for Inputs and at end
            ((index == 2 && Params.Input.Count == 3) || // start with 3 inputs
             (index == 3 && Params.Input.Count == 4)));
  }

  public bool CanRemoveParameter(GH_ParameterSide side, int index)
  {
    // Items, properties and the last input (_Enable) cannot be removed; with 5 inputs only indices
    // 2 and 3 can.
    return side == GH_ParameterSide.Input && // only remove from Inputs and not first"items or last"Properties"
           (index > 1 && index < Params.Input.Count - 1);
  }

  public IGH_Param CreateParameter(GH_ParameterSide side, int index)
  {
    var param = new Param_Integer
    {
      Access = GH_ParamAccess.item,
      Name = (Params.Input.Count == 3) ? "_X" : "_Y",
      NickName = (Params.Input.Count == 3) ? "_X" : "_Y",
      MutableNickName = false,
      Optional = true,
    };

    // Set some defualt values
    param.AddVolatileData(new GH_Path(0), 0, new GH_Integer((Params.Input.Count == 3) ? Dashboard.DefaultAnchor.X : Dashboard.DefaultAnchor.Y));
    return param;
  }

  public bool DestroyParameter(GH_ParameterSide side, int index)
  {
    return true;
  }

  public void VariableParameterMaintenance()
  {
  }

  protected override System.Drawing.Bitmap Icon => Resources.Icons.DashboardShow;

  public override Guid ComponentGuid => Grasshopper_TemplatePublic.GetPublicGuid(InternalGuid);

  public Guid InternalGuid => new Guid("9f981c6e-45a3-44b8-a998-1a23d50dfe0e");

  private void ExportData_Click(object s, EventArgs ev)
  {
    DashboardExport.ExportDashboardItemDialog(items);
  }
}

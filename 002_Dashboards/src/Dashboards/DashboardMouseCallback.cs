/*
 * Turns Rhino mouse events into dashboard interaction: hover highlighting, pin toggling,
 * expand/collapse on double-click, and a right-click context menu that forwards to DashboardItem
 * and Dashboard operations. OnMouseMove keeps the dashboard's highlighted item and target in step
 * with the pointer and redraws only when what is highlighted has changed. OnMouseDown and
 * OnMouseDoubleClick act only when the pointer is inside the dashboard; they then set e.Cancel so
 * Rhino itself does not handle the click. The menu click handlers and the Set* methods are wired
 * by OnMouseDown and all read the shared Dashboard, Component and cached Doc. Dashboard must be
 * assigned before any event arrives, since most handlers dereference it without a null check.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Setup;
using Rhino;

namespace RENLAVIA.Dashboards
{
  /// <summary>
  /// Mouse callback bound to one Dashboard; while Enabled, Rhino calls its overrides for mouse
  /// events in every view.
  /// </summary>
  public class DashboardMouseCallback : Rhino.UI.MouseCallback
  {
    /// <summary>
    /// Last pointer position in viewport client pixels, overwritten on every move and mouse-down;
    /// hit tests against the dashboard use these coordinates.
    /// </summary>
    public Point Point { get; set; }
    /// <summary>
    /// Optional Grasshopper component that owns this dashboard; when it is locked or hidden, the
    /// next mouse move switches this callback off, and the hide menu entry sets its Hidden flag.
    /// </summary>
    public IGH_Component? Component { get; set; }
    /// <summary>
    /// Name of the active viewport of the view the pointer last entered; it is only written here.
    /// </summary>
    public string? HoverViewportName { get; set; }
    public Dashboard? Dashboard { get; set; }

    private RhinoDoc? doc;
    /// <summary>
    /// Set when the pointer enters a view and cleared by the next mouse-down, which first forces a
    /// full redraw so the view being clicked is up to date.
    /// </summary>
    private bool _changedViewport = false;

    /// <summary>
    /// Lazily captures RhinoDoc.ActiveDoc on first use and keeps it, so later switches of the
    /// active document are not followed through this property.
    /// </summary>
    private RhinoDoc Doc
    {
      get
      {
        doc ??= RhinoDoc.ActiveDoc;
        return doc;
      }
    }

    /// <summary>
    /// Turns the callback on immediately; the dashboard must be assigned afterwards through the
    /// property.
    /// </summary>
    public DashboardMouseCallback()
    {
      Enabled = true;
    }

    /// <summary>
    /// Captures the active document and the dashboard up front but does not set Enabled itself, so
    /// the caller decides when events start flowing.
    /// </summary>
    public DashboardMouseCallback(Dashboard? dashboard)
    {
      doc = RhinoDoc.ActiveDoc;
      Dashboard = dashboard;
    }

    /// <summary>
    /// Handles the mouse enter event for the dashboard.
    /// </summary>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseEnter(Rhino.UI.MouseCallbackEventArgs e)
    {
      if (e.View != null && e.View.ActiveViewport != null)
      {
        HoverViewportName = e.View.ActiveViewport.Name;
      }

      // Any view entry marks the next mouse-down as needing a full redraw before handling the
      // click.
      _changedViewport = true;
    }

    /// <summary>
    /// Handles the mouse move event for the dashboard.
    /// </summary>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseMove(Rhino.UI.MouseCallbackEventArgs e)
    {
      // Without a dashboard there is nothing to hit-test, so the callback disables itself and
      // stops receiving events.
      if (Dashboard == null)
      {
        Enabled = false;
        Dashboard.WL("Mousehandler Disabled, no dashboards");
        return;
      }
      // A locked or hidden owning component turns the callback off; nothing in this class turns it
      // back on.
      if (Component != null)
        if (Component.Locked || Component.Hidden)
        {
          Enabled = false;
          return;
        }

      Point = e.ViewportPoint;
      // Snapshot the previous highlight before it is reset, so the comparison below can tell
      // whether the pointer moved onto a different item or target.
      var highlighted = Dashboard.HighlightedItem;
      var target = Dashboard.HighlightedTarget;

      // Work is done when the pointer is over the dashboard or something was highlighted before,
      // so leaving the dashboard still clears the old highlight.
      if (Dashboard.IsMouseInside(Point.X, Point.Y) || highlighted != null || target != null)

      {
        // Reset then recompute from the current point; for example, moving from item A onto item B
        // leaves highlighted as A and HighlightedItem as B, so the views are redrawn.
        Dashboard.ResetHighlights();
        Dashboard.UpdateHighlightedItem(Point.X, Point.Y);
        // Same item and target as before: redraw only when the pointer sits on that item's pin and
        // the item reports PinnedMouseOver, so the pin hover feedback appears without repainting
        // on every move.
        if (highlighted != Dashboard.HighlightedItem || target != Dashboard.HighlightedTarget)
          Doc.Views.Redraw();
        else if (Dashboard.HighlightedItem != null)
          if (Dashboard.HighlightedItem.ContainsPin(Point.X, Point.Y))
            if (Dashboard.HighlightedItem.PinnedMouseOver)
              Doc.Views.Redraw();
      }
      else
      {
        // Outside the dashboard: if an item is still reported as highlighted, clear it and redraw
        // all views when ShowAllViewPorts is on or the item has associated geometry that may show
        // elsewhere, otherwise just the active view; a leftover wasHighlighted flag also triggers
        // a full redraw.
        if (Dashboard.HighlightedItem != null)
        {
          Dashboard.ResetHighlights();
          if (Dashboard.ShowAllViewPorts || Dashboard.HighlightedItem.AssociatedGeometry?.Count > 0)
            Doc.Views.Redraw();
          else
            Doc.Views.ActiveView.Redraw();
        }
        else if (Dashboard.wasHighlighted)
          Doc.Views.Redraw();
      }
      // The base handler runs for every move that reaches this point, whether or not the dashboard
      // reacted.
      base.OnMouseMove(e);
    }

    /// <summary>
    /// Handles the mouse down event for the dashboard.
    /// </summary>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseDown(Rhino.UI.MouseCallbackEventArgs e)
    {
      // Store the click position so the hit tests and the menu placement below use the same point.
      Point = e.ViewportPoint;

      // First click after entering a view repaints all views once before the click is handled.
      if (_changedViewport)
      {
        Doc.Views.Redraw();
        _changedViewport = false;
      }

      if (Dashboard != null)
        if (Dashboard.IsMouseInside(Point.X, Point.Y))
          if (Dashboard.HighlightedItem != null)
          {
            // Cancelling keeps Rhino from treating a click on a highlighted dashboard item as a
            // normal viewport click, such as picking objects behind it.
            e.Cancel = true;

            switch (e.MouseButton)
            {
              case Rhino.UI.MouseButton.Left:
                // Left click on the pin flips PinnedPreview: any mode whose value is 0 becomes
                // AlwaysOn, and every other mode goes back to Auto.
                if (Dashboard.HighlightedItem != null && Dashboard.HighlightedItem.PinnedMouseOver)
                  Dashboard.HighlightedItem.PinnedPreview = Dashboard.HighlightedItem.PinnedPreview == 0
                    ? DashboardItem.PinPreviewMode.AlwaysOn
                    : DashboardItem.PinPreviewMode.Auto;
                break;
              case Rhino.UI.MouseButton.Right:
                // Right click builds a fresh menu on every click, so which entries appear always
                // reflects the current state of the selected and highlighted items.
                var ctm = new ContextMenuStrip();

                var logoitem = Dashboard?.Items.FirstOrDefault();
                // The logo submenu appears only when ConfigCorePublic.IsLINK() holds and the
                // selected item is the first item of the dashboard.
                if (ConfigCorePublic.IsLINK() && logoitem != null && Dashboard.SelectedItem != null && Dashboard.SelectedItem == logoitem)
                {
                  var logoMenu = new ToolStripMenuItem("Logo...");
                  logoMenu.ToolTipText = "Logo";

                  var logoNone = new ToolStripMenuItem("None");
                  // "None" is checked for any Logo value at or below None, not only for None
                  // itself.
                  logoNone.Checked = Dashboard.Logo <= Dashboard.LogoDisplay.None;
                  logoNone.Click += (s, ev) => { SetLogo(Dashboard.LogoDisplay.None); };

                  var logoWhite = new ToolStripMenuItem("White");
                  logoWhite.Checked = Dashboard.Logo == Dashboard.LogoDisplay.White;
                  logoWhite.Click += (s, ev) => { SetLogo(Dashboard.LogoDisplay.White); };

                  var logoBlack = new ToolStripMenuItem("Black");
                  logoBlack.Checked = Dashboard.Logo == Dashboard.LogoDisplay.Black;
                  logoBlack.Click += (s, ev) => { SetLogo(Dashboard.LogoDisplay.Black); };


                  logoMenu.DropDownItems.AddRange(new ToolStripItem[] { logoNone, logoWhite, logoBlack });
                  logoMenu.ToolTipText = "Logo";

                  ctm.Items.Add(logoMenu);
                }

                // UseOverlayChannel is a nullable bool: null means Auto, true means Overlay and
                // false means Foreground, and SetOverlay writes these same three values.
                var drawChannelsMenu = new ToolStripMenuItem("DrawChannels...");

                var overlayChannelMenu = new ToolStripMenuItem("Dashboard");
                overlayChannelMenu.ToolTipText = "Sometimes colors are tweaked a bit. if your legend looks off, you might try changing this";

                var overlayChannelAuto = new ToolStripMenuItem("Auto (Default)");
                // The three Checked tests cover null, true and false, so exactly one entry of this
                // submenu is checked at a time.
                overlayChannelAuto.Checked = !Dashboard.UseOverlayChannel.HasValue;
                overlayChannelAuto.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Auto);
                overlayChannelAuto.ToolTipText = "Tries to guess if there are any false color meshes in your associated geometry";

                var overlayChannelOverlay = new ToolStripMenuItem("Overlay");
                overlayChannelOverlay.Checked = Dashboard.UseOverlayChannel.GetValueOrDefault();
                overlayChannelOverlay.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Overlay);

                var overlayChannelForeground = new ToolStripMenuItem("Foreground (Hide in ViewCaptureToClipboard)");
                // GetValueOrDefault(true) maps null to true, so this test is true only for an
                // explicit false, which is the Foreground state.
                overlayChannelForeground.Checked = !Dashboard.UseOverlayChannel.GetValueOrDefault(true);
                overlayChannelForeground.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Foreground);

                overlayChannelMenu.DropDownItems.AddRange(new ToolStripItem[] { overlayChannelAuto, overlayChannelOverlay, overlayChannelForeground });

                // The 3D submenu follows the same null, true, false pattern over
                // UseOverlayChannel3d; its third entry is labelled PostDraw but passes
                // DrawChannel.Foreground.
                var overlayChannel3dMenu = new ToolStripMenuItem("3D Previews");
                overlayChannel3dMenu.ToolTipText = "Change this to have stuff shown on top of 3d";

                var overlayChannel3dAuto = new ToolStripMenuItem("Auto (Default)");
                overlayChannel3dAuto.Checked = !Dashboard.UseOverlayChannel3d.HasValue;
                overlayChannel3dAuto.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Auto);
                overlayChannel3dAuto.ToolTipText = "Tries to guess if there are any false color meshes in your associated geometry";

                var overlayChannel3dOverlay = new ToolStripMenuItem("Overlay");
                overlayChannel3dOverlay.Checked = Dashboard.UseOverlayChannel3d.GetValueOrDefault();
                overlayChannel3dOverlay.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Overlay);

                var overlayChannel3dPostDraw = new ToolStripMenuItem("PostDraw");
                overlayChannel3dPostDraw.Checked = !Dashboard.UseOverlayChannel3d.GetValueOrDefault(true);
                overlayChannel3dPostDraw.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Foreground);

                overlayChannel3dMenu.DropDownItems.AddRange(new ToolStripItem[] { overlayChannel3dAuto, overlayChannel3dOverlay, overlayChannel3dPostDraw });

                drawChannelsMenu.DropDownItems.AddRange(new ToolStripItem[] { overlayChannelMenu, overlayChannel3dMenu });
                ctm.Items.Add(drawChannelsMenu);

                // The hide entry needs a component to hide, so it appears only when one is
                // attached.
                if (Component != null)
                {
                  var menuHideGH = new ToolStripMenuItem("Hide entire dashboard");

                  menuHideGH.ToolTipText = "Hides the relevant grasshopper component";
                  menuHideGH.Click += menuHideGH_OnClick;
                  ctm.Items.Add(menuHideGH);

                  ctm.Items.Add(new ToolStripSeparator());
                }


                // From here on, SelectedItem is dereferenced without a null check, so a right
                // click is expected to leave an item selected.
                if (Dashboard.SelectedItem.Children.Count > 0)
                {
                  // "Turn on" is offered only if some item under the selection has associated
                  // geometry and is not already AlwaysOn, so the entry never appears when there is
                  // nothing to pin.
                  var unpinnedChildren = Dashboard.SelectedItem.GetAll(true).Any(i => i.AssociatedGeometry != null && i.AssociatedGeometry.Count > 0 && i.PinnedPreview != DashboardItem.PinPreviewMode.AlwaysOn);
                  if (unpinnedChildren)
                  {
                    var menuPinAllNested = new ToolStripMenuItem("Turn on all nested pinning");
                    menuPinAllNested.Image = Resources.Icons.Unpin;
                    menuPinAllNested.Click += menuPinAllNested_OnClick;
                    ctm.Items.Add(menuPinAllNested);
                  }
                }

                // "Turn off" is offered only when the selection has children and HasNestedPins
                // reports at least one pin below it.
                if (Dashboard.SelectedItem.Children.Count > 0 && Dashboard.SelectedItem.HasNestedPins())
                {
                  var menuUnpinAllNested = new ToolStripMenuItem("Turn off all nested pinning");
                  menuUnpinAllNested.Image = Resources.Icons.Pin;
                  menuUnpinAllNested.Click += menuUnpinAllNested_OnClick;
                  ctm.Items.Add(menuUnpinAllNested);
                }




                // Zoom is offered when the selection has Rhino object ids or associated geometry,
                // since either gives something to frame.
                if ((Dashboard.SelectedItem.RhinoGuids != null && Dashboard.SelectedItem.RhinoGuids.Count > 0) ||
                     Dashboard.SelectedItem.AssociatedGeometry?.Count > 0)
                {
                  var menuZoom = new ToolStripMenuItem("Zoom in viewport");
                  menuZoom.Image = Resources.Icons.zoom;
                  menuZoom.Click += menuZoom_OnClick;
                  ctm.Items.Add(menuZoom);
                }

                // Selecting Rhino objects needs object ids, so this entry is gated on RhinoGuids
                // of the highlighted item rather than on its geometry.
                if (Dashboard.HighlightedItem.RhinoGuids != null && Dashboard.HighlightedItem.RhinoGuids.Count > 0)
                {
                  var menuSelectItem = new ToolStripMenuItem("Select Rhino objects");
                  menuSelectItem.Image = Resources.Icons.select;
                  menuSelectItem.Click += menuSelect_OnClick;
                  ctm.Items.Add(menuSelectItem);
                }

                // Baking associated geometry is offered only when the highlighted item carries
                // some.
                if (Dashboard.HighlightedItem.AssociatedGeometry?.Count > 0)
                {
                  var menuBakeGeometryItem = new ToolStripMenuItem("Bake Associated Geometry");
                  menuBakeGeometryItem.Image = Resources.Icons.bake;
                  menuBakeGeometryItem.Click += menuBakeAssociatedGeometry;
                  ctm.Items.Add(menuBakeGeometryItem);
                }

                // The 3d dashboard and 2d description bake entries are added on every right click,
                // with no condition.
                var menuBakeDashboardItem = new ToolStripMenuItem("Bake a 3d dashboard");
                menuBakeDashboardItem.ToolTipText = "In order to included nested items, you'd have to expand those items manually yourself first!";
                menuBakeDashboardItem.Image = Resources.Icons.DashboardItem;
                menuBakeDashboardItem.Click += menuBakeDashboard;
                ctm.Items.Add(menuBakeDashboardItem);


                var menuBakeDescriptionItem = new ToolStripMenuItem("Bake Description 2d");
                menuBakeDescriptionItem.ToolTipText = "Bake the desctiption in this dashboard item";
                menuBakeDescriptionItem.Click += menuBakeDescription;
                ctm.Items.Add(menuBakeDescriptionItem);

                // The expand/collapse submenu is filled conditionally below and attached only if
                // it ends up with entries.
                var menuExpandCollapse = new ToolStripMenuItem("Expand/Collapse...");
                ctm.Items.Add(new ToolStripSeparator());

                if (Dashboard.SelectedItem.Children.Count > 0)
                {
                  var menuExpandAllNested = new ToolStripMenuItem("Expand all nested");
                  menuExpandAllNested.Click += menuExpandAllNested_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menuExpandAllNested);

                  var menuCollapseAllNested = new ToolStripMenuItem("Collapse all nested");
                  menuCollapseAllNested.Click += menuCollapseAllNested_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menuCollapseAllNested);
                }

                if (Dashboard.SelectedItem.Children.Count > 0 && Dashboard.SelectedItem.ShowChildren)
                {
                  // A separator goes in only when earlier entries exist, so the submenu never
                  // starts with one.
                  if (menuExpandCollapse.DropDownItems.Count > 0) menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menuCollapseChildrenItem = new ToolStripMenuItem("Collapse children");
                  menuCollapseChildrenItem.Click += menuCollapseChildren_OnClick;

                  var menuExpandChildrenItem = new ToolStripMenuItem("Expand children");
                  menuExpandChildrenItem.Click += menuExpandChildren_OnClick;

                  menuExpandCollapse.DropDownItems.Add(menuCollapseChildrenItem);
                  menuExpandCollapse.DropDownItems.Add(menuExpandChildrenItem);

                  // Entries that act on children of the selection appear only while its children
                  // are currently shown.
                  var menuExpandChildrenOfSiblingsItem = new ToolStripMenuItem("Expand children of siblings");
                  menuExpandChildrenOfSiblingsItem.ToolTipText = "Was Cousins?";
                  menuExpandChildrenOfSiblingsItem.Click += menuExpandChildrenOfSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menuExpandChildrenOfSiblingsItem);
                }

                // "Expand this and siblings" is offered when at least one sibling has children
                // that are currently hidden.
                if (Dashboard.SelectedItem.GetSiblings().Any(di => !di.ShowChildren && di.Children != null && di.Children.Count > 0))
                {
                  if (menuExpandCollapse.DropDownItems.Count > 0) menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menuExpandSiblingsItem = new ToolStripMenuItem("Expand this and siblings");
                  menuExpandSiblingsItem.Click += menuExpandSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menuExpandSiblingsItem);
                }

                if (Dashboard.SelectedItem.GetSiblings().Any(di => di.ShowChildren && di.Children != null && di.Children.Count > 0))
                {
                  // Here a separator is added only if the last entry is not already one, which
                  // avoids two separators in a row.
                  if (menuExpandCollapse.DropDownItems.Count > 0
                      && menuExpandCollapse.DropDownItems[menuExpandCollapse.DropDownItems.Count - 1].GetType() != typeof(ToolStripSeparator))
                    menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menuCollapseSiblingsItem = new ToolStripMenuItem("Collapse this and siblings");
                  menuCollapseSiblingsItem.Click += menuCollapseSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menuCollapseSiblingsItem);
                }

                // An empty expand/collapse submenu is left out of the menu entirely.
                if (menuExpandCollapse.DropDownItems.Count > 0)
                  ctm.Items.Add(menuExpandCollapse);


                if (Dashboard.HighlightedItem.Component != null)
                {
                  var menuSelectGHItem = new ToolStripMenuItem("Select in Grasshopper");
                  menuSelectGHItem.Click += menuSelectGH_OnClick;
                  menuSelectGHItem.Image = Resources.Icons.Extend;
                  ctm.Items.Add(menuSelectGHItem);
                }

                // The export entry is added on every right click; its handler does nothing when no
                // item is selected.
                ctm.Items.Add(new ToolStripSeparator());
                var menuExportItem = new ToolStripMenuItem("Export to pdf/xls/json...");
                menuExportItem.Image = Resources.Icons.Save;
                menuExportItem.Click += menuExportObjects;
                ctm.Items.Add(menuExportItem);

                // right click menu items of selected items
                if (Dashboard.HighlightedItem.RightClickMenuItems != null && Dashboard.HighlightedItem.RightClickMenuItems.Count > 0)
                {
                  ctm.Items.Add(new ToolStripSeparator());
                  // Item-supplied entries: a key ending in "_ON" becomes a submenu named by the
                  // key without that suffix, with True calling that callback and False calling the
                  // matching "_OFF" callback if there is one.
                  foreach (var item in Dashboard.HighlightedItem.RightClickMenuItems)
                  {
                    // Example: keys "Grid_ON" and "Grid_OFF" yield one "Grid" submenu with True
                    // and False; a plain key "Export" yields a plain entry; a lone "Grid_OFF" also
                    // yields a plain entry.
                    if (item.Key.EndsWith("_ON"))
                    {
                      var firstName = item.Key.Substring(0, item.Key.Length - 3);
                      var toggleMenu = new ToolStripMenuItem(firstName);

                      // Create ON menu
                      var onMenu = new ToolStripMenuItem($"True");
                      // The lambda reads Dashboard.HighlightedItem when clicked, not when the menu
                      // is built, and passes the callback itself as sender.
                      onMenu.Click += (s, ev) => { item.Value.Invoke(item.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                      toggleMenu.DropDownItems.Add(onMenu);

                      // Create OFF menu if it exists
                      if (Dashboard.HighlightedItem.RightClickMenuItems.Any(i => i.Key == firstName + "_OFF"))
                      {
                        // The "_OFF" partner is looked up by exact key; it is rendered here as
                        // False and skipped in the plain-entry branch, so it does not appear
                        // twice.
                        var itemOff = Dashboard.HighlightedItem.RightClickMenuItems.First(i => i.Key == firstName + "_OFF");
                        var offMenu = new ToolStripMenuItem("False");
                        offMenu.Click += (s, ev) => { itemOff.Value.Invoke(itemOff.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                        toggleMenu.DropDownItems.Add(offMenu);
                      }

                      ctm.Items.Add(toggleMenu);
                    }
                    else if (!item.Key.EndsWith("_OFF") || !Dashboard.HighlightedItem.RightClickMenuItems.Keys.Contains($"{item.Key.Substring(0, item.Key.Length - 4)}_ON"))
                    {
                      // Reached for keys without the "_ON" suffix that are not the "_OFF" half of
                      // a pair, including an "_OFF" key with no "_ON" partner.
                      var customItem = new ToolStripMenuItem(item.Key);
                      customItem.Click += (s, ev) => { item.Value.Invoke(item.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                      ctm.Items.Add(customItem);
                    }
                  }
                }

                // The menu is placed at the click point, converted from viewport client pixels to
                // screen coordinates.
                var vp = e.View.ActiveViewport;
                ctm.Show(vp.ClientToScreen(e.ViewportPoint));

                break;
            }

            // Every click handled on a highlighted item, of any button, ends with a redraw of all
            // views or only the active one, per ShowAllViewPorts.
            if (Dashboard.ShowAllViewPorts)
              Doc.Views.Redraw();
            else
              Doc.Views.ActiveView.Redraw();
          }
      // The base handler is always called, including after e.Cancel was set above.
      base.OnMouseDown(e);
    }

    /// <summary>
    /// Selection changes how Rhino draws the objects, so all views are redrawn afterwards.
    /// </summary>
    public void menuSelect_OnClick(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.SelectRhinoGeometries();
      Doc.Views.Redraw();
    }

    private void menuZoom_OnClick(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.ZoomToRhinoGeometries();
    }

    private void menuSelectGH_OnClick(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.SelectGrasshopperComponent();
      Grasshopper.Instances.ActiveCanvas?.Refresh();
    }

    /// <summary>
    /// Hides the owning component, disables the dashboard, then refreshes the Grasshopper canvas
    /// and the Rhino views so the dashboard disappears right away.
    /// </summary>
    private void menuHideGH_OnClick(object sender, EventArgs e)
    {
      if (Component != null)
      {
        Component.Hidden = true;
        Dashboard.Enabled = false;
        Grasshopper.Instances.ActiveCanvas?.Refresh();
        Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        // The active view of the cached document is redrawn as well, after all views of
        // RhinoDoc.ActiveDoc.
        Doc.Views.ActiveView.Redraw();
      }


    }

    /// <summary>
    /// Bake handlers forward to the highlighted item and redraw all views so newly added objects
    /// show up.
    /// </summary>
    private void menuBakeAssociatedGeometry(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.BakeRhinoGeometries();
      Doc.Views.Redraw();
    }

    private void menuBakeDashboard(object sender, EventArgs e)
    {
      // BakeLegend receives the whole dashboard together with the true flag.
      Dashboard.HighlightedItem?.BakeLegend(Dashboard, true);
      Doc.Views.Redraw();
    }

    private void menuBakeDescription(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.BakeDescription();
      Doc.Views.Redraw();
    }

    /// <summary>
    /// Expand and collapse handlers change the selected item's tree and redraw all views or only
    /// the active one, per ShowAllViewPorts, matching how the dashboard is shown.
    /// </summary>
    public void menuCollapseChildren_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.CollapseChildren();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    public void menuExpandAllNested_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.ExpandAllNested();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    /// <summary>
    /// Pinning changes what is previewed in the scene, so these two handlers always redraw all
    /// views.
    /// </summary>
    public void menuPinAllNested_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.PinAllNested();

      Doc.Views.Redraw();
    }

    public void menuUnpinAllNested_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.UnpinAllNested();

      Doc.Views.Redraw();
    }


    public void menuCollapseAllNested_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.CollapseAllNested();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    public void menuExpandChildren_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.ExpandChildren();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    public void menuExpandChildrenOfSiblings_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.ExpandChildrenOfSiblings();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    public void menuExpandSiblings_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.ExpandSiblings();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }

    public void menuCollapseSiblings_OnClick(object sender, EventArgs e)
    {
      Dashboard.SelectedItem?.CollapseSiblings();

      if (Dashboard.ShowAllViewPorts)
        Doc.Views.Redraw();
      else
        Doc.Views.ActiveView.Redraw();
    }
    /// <summary>
    /// Opens the export dialog for the selected item only; with no selection the click is ignored.
    /// </summary>
    public void menuExportObjects(object sender, EventArgs e)
    {
      if (Dashboard.SelectedItem != null)
      {
        DashboardExport.ExportDashboardItemDialog(Dashboard.SelectedItem);
      }
    }

    /// <summary>
    /// Double-click inside the dashboard toggles whether the selected item shows its children; the
    /// click is cancelled so Rhino does not act on it.
    /// </summary>
    protected override void OnMouseDoubleClick(Rhino.UI.MouseCallbackEventArgs e)
    {
      if (Dashboard != null)
        if (Dashboard.IsMouseInside(e.ViewportPoint.X, e.ViewportPoint.Y))
        {
          e.Cancel = true;
          if (Dashboard.SelectedItem != null)
          {
            // Each double-click flips the state, so two double-clicks restore the original
            // expansion.
            Dashboard.SelectedItem.ShowChildren = !Dashboard.SelectedItem.ShowChildren;
            if (Dashboard.ShowAllViewPorts)
              Doc.Views.Redraw();
            else
              Doc.Views.ActiveView.Redraw();
          }
        }

      base.OnMouseDoubleClick(e);
    }
    /// <summary>
    /// Stores the logo choice on the dashboard and copies it to a GH_Dashboard_Show component, so
    /// both hold the same value; only the active view is redrawn.
    /// </summary>
    public void SetLogo(Dashboard.LogoDisplay logo)
    {
      Dashboard.Logo = logo;
      if (Component != null && Component is Components.GH_Dashboard_Show comp)
      {
        comp.LogoDisplay = logo;
      }

      Doc.Views.ActiveView.Redraw();
    }
    /// <summary>
    /// Maps the channel onto UseOverlayChannel and redraws only when the stored value actually
    /// changes; the component copy is updated even when it does not.
    /// </summary>
    public void SetOverlay(Dashboard.DrawChannel channel)
    {
      switch (channel)
      {
        case Dashboard.DrawChannel.Auto:
          if (Dashboard.UseOverlayChannel != null)
          {
            Dashboard.UseOverlayChannel = null;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        case Dashboard.DrawChannel.Overlay:
          // GetValueOrDefault() treats null as false, so choosing Overlay from Auto or Foreground
          // both store true and redraw.
          if (!Dashboard.UseOverlayChannel.GetValueOrDefault())
          {
            Dashboard.UseOverlayChannel = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        case Dashboard.DrawChannel.Foreground:
          // GetValueOrDefault(true) treats null as true, so choosing Foreground from Auto or
          // Overlay both store false and redraw.
          if (Dashboard.UseOverlayChannel.GetValueOrDefault(true))
          {
            Dashboard.UseOverlayChannel = false;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        default:
          break;
      }

      // The choice is mirrored onto a GH_Dashboard_Show component, if that is the attached type,
      // so both hold the same value.
      if (Component != null && Component is Components.GH_Dashboard_Show comp)
      {
        comp.DrawChannel = channel;
      }
    }

    /// <summary>
    /// Same mapping as SetOverlay, applied to the 3D preview channel and DrawChannel3d on the
    /// component.
    /// </summary>
    public void SetOverlay3d(Dashboard.DrawChannel channel)
    {
      switch (channel)
      {
        case Dashboard.DrawChannel.Auto:
          if (Dashboard.UseOverlayChannel3d != null)
          {
            Dashboard.UseOverlayChannel3d = null;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        case Dashboard.DrawChannel.Overlay:
          if (!Dashboard.UseOverlayChannel3d.GetValueOrDefault())
          {
            Dashboard.UseOverlayChannel3d = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        // Foreground here stores false, which the menu above shows as PostDraw.
        case Dashboard.DrawChannel.Foreground:
          if (Dashboard.UseOverlayChannel3d.GetValueOrDefault(true))
          {
            Dashboard.UseOverlayChannel3d = false;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        default:
          break;
      }

      if (Component != null && Component is Components.GH_Dashboard_Show comp)
      {
        comp.DrawChannel3d = channel;
      }
    }
  }
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Setup;
using Rhino;

namespace RENLAVIA.Dashboards
{
  public class DashboardMouseCallback : Rhino.UI.MouseCallback
  {
    public Point Point { get; set; }
    public IGH_Component? Component { get; set; }
    public string? HoverViewportName { get; set; }
    public Dashboard? Dashboard { get; set; }

    private RhinoDoc? doc;
    private bool _changedViewport = false;

    private RhinoDoc Doc
    {
      get
      {
        doc ??= RhinoDoc.ActiveDoc;
        return doc;
      }
    }

    public DashboardMouseCallback()
    {
      Enabled = true;
    }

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

      _changedViewport = true;
    }

    /// <summary>
    /// Handles the mouse move event for the dashboard.
    /// </summary>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseMove(Rhino.UI.MouseCallbackEventArgs e)
    {
      if (Dashboard == null)
      {
        Enabled = false;
        Dashboard.WL("Mousehandler Disabled, no dashboards");
        return;
      }
      if (Component != null)
        if (Component.Locked || Component.Hidden)
        {
          Enabled = false;
          return;
        }

      Point = e.ViewportPoint;
      var highlighted = Dashboard.HighlightedItem;
      var target = Dashboard.HighlightedTarget;

      if (Dashboard.IsMouseInside(Point.X, Point.Y) || highlighted != null || target != null)

      {
        Dashboard.ResetHighlights();
        Dashboard.UpdateHighlightedItem(Point.X, Point.Y);
        if (highlighted != Dashboard.HighlightedItem || target != Dashboard.HighlightedTarget)
          Doc.Views.Redraw();
        else if (Dashboard.HighlightedItem != null)
          if (Dashboard.HighlightedItem.ContainsPin(Point.X, Point.Y))
            if (Dashboard.HighlightedItem.PinnedMouseOver)
              Doc.Views.Redraw();
      }
      else
      {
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
      base.OnMouseMove(e);
    }

    /// <summary>
    /// Handles the mouse down event for the dashboard.
    /// </summary>
    /// <param name="e">The mouse event arguments.</param>
    protected override void OnMouseDown(Rhino.UI.MouseCallbackEventArgs e)
    {
      Point = e.ViewportPoint;

      if (_changedViewport)
      {
        Doc.Views.Redraw();
        _changedViewport = false;
      }

      if (Dashboard != null)
        if (Dashboard.IsMouseInside(Point.X, Point.Y))
          if (Dashboard.HighlightedItem != null)
          {
            e.Cancel = true;

            switch (e.MouseButton)
            {
              case Rhino.UI.MouseButton.Left:
                if (Dashboard.HighlightedItem != null && Dashboard.HighlightedItem.PinnedMouseOver)
                  Dashboard.HighlightedItem.PinnedPreview = Dashboard.HighlightedItem.PinnedPreview == 0
                    ? DashboardItem.PinPreviewMode.AlwaysOn
                    : DashboardItem.PinPreviewMode.Auto;
                break;
              case Rhino.UI.MouseButton.Right:
                var ctm = new ContextMenuStrip();

                var logoitem = Dashboard?.Items.FirstOrDefault();
                if (ConfigCorePublic.IsLINK() && logoitem != null && Dashboard.SelectedItem != null && Dashboard.SelectedItem == logoitem)
                {
                  var logoMenu = new ToolStripMenuItem("Logo...");
                  logoMenu.ToolTipText = "Logo";

                  var logoNone = new ToolStripMenuItem("None");
                  logoNone.Checked = (int)Dashboard.Logo <= 1;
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

                var viewcapmenu = new ToolStripMenuItem("DrawChannels...");

                var viewcapmenu1 = new ToolStripMenuItem("Dashboard");
                viewcapmenu1.ToolTipText = "Sometimes colors are tweaked a bit. if your legend looks off, you might try changing this";

                var viewcapmenu1a = new ToolStripMenuItem("Auto (Default)");
                viewcapmenu1a.Checked = !Dashboard.UseOverlayChannel.HasValue;
                viewcapmenu1a.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Auto);
                viewcapmenu1a.ToolTipText = "Tries to guess if there are any false color meshes in your associated geometry";

                var viewcapmenu1b = new ToolStripMenuItem("Overlay");
                viewcapmenu1b.Checked = Dashboard.UseOverlayChannel.GetValueOrDefault();
                viewcapmenu1b.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Overlay);

                var viewcapmenu1c = new ToolStripMenuItem("Foreground (Hide in ViewCaptureToClipboard)");
                viewcapmenu1c.Checked = !Dashboard.UseOverlayChannel.GetValueOrDefault(true);
                viewcapmenu1c.Click += (s, ev) => SetOverlay(Dashboard.DrawChannel.Foreground);

                viewcapmenu1.DropDownItems.AddRange(new ToolStripItem[] { viewcapmenu1a, viewcapmenu1b, viewcapmenu1c });

                var viewcapmenu2 = new ToolStripMenuItem("3D Previews");
                viewcapmenu2.ToolTipText = "Change this to have stuff shown on top of 3d";

                var viewcapmenu2a = new ToolStripMenuItem("Auto (Default)");
                viewcapmenu2a.Checked = !Dashboard.UseOverlayChannel3d.HasValue;
                viewcapmenu2a.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Auto);
                viewcapmenu2a.ToolTipText = "Tries to guess if there are any false color meshes in your associated geometry";

                var viewcapmenu2b = new ToolStripMenuItem("Overlay");
                viewcapmenu2b.Checked = Dashboard.UseOverlayChannel3d.GetValueOrDefault();
                viewcapmenu2b.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Overlay);

                var viewcapmenu2c = new ToolStripMenuItem("PostDraw");
                viewcapmenu2c.Checked = !Dashboard.UseOverlayChannel3d.GetValueOrDefault(true);
                viewcapmenu2c.Click += (s, ev) => SetOverlay3d(Dashboard.DrawChannel.Foreground);

                viewcapmenu2.DropDownItems.AddRange(new ToolStripItem[] { viewcapmenu2a, viewcapmenu2b, viewcapmenu2c });

                viewcapmenu.DropDownItems.AddRange(new ToolStripItem[] { viewcapmenu1, viewcapmenu2 });
                ctm.Items.Add(viewcapmenu);

                if (Component != null)
                {
                  var menuHideGH = new ToolStripMenuItem("Hide entire dashboard");

                  menuHideGH.ToolTipText = "Hides the relevant grasshopper component";
                  menuHideGH.Click += menuHideGH_OnClick;
                  ctm.Items.Add(menuHideGH);

                  ctm.Items.Add(new ToolStripSeparator());
                }


                if (Dashboard.SelectedItem.Children.Count > 0)
                {
                  var unpinnedChildren = Dashboard.SelectedItem.GetAll(true).Any(i => i.AssociatedGeometry != null && i.AssociatedGeometry.Count > 0 && i.PinnedPreview != DashboardItem.PinPreviewMode.AlwaysOn);
                  if (unpinnedChildren)
                  {
                    var menuPinAllNested = new ToolStripMenuItem("Turn on all nested pinning");
                    menuPinAllNested.Image = Resources.Icons.Unpin;
                    menuPinAllNested.Click += menuPinAllNested_OnClick;
                    ctm.Items.Add(menuPinAllNested);
                  }
                }

                if (Dashboard.SelectedItem.Children.Count > 0 && Dashboard.SelectedItem.HasNestedPins())
                {
                  var menuUnpinAllNested = new ToolStripMenuItem("Turn off all nested pinning");
                  menuUnpinAllNested.Image = Resources.Icons.Pin;
                  menuUnpinAllNested.Click += menuUnpinAllNested_OnClick;
                  ctm.Items.Add(menuUnpinAllNested);
                }




                if ((Dashboard.SelectedItem.RhinoGuids != null && Dashboard.SelectedItem.RhinoGuids.Count > 0) ||
                     Dashboard.SelectedItem.AssociatedGeometry?.Count > 0)
                {
                  var menuZoom = new ToolStripMenuItem("Zoom in viewport");
                  menuZoom.Image = Resources.Icons.zoom;
                  menuZoom.Click += menuZoom_OnClick;
                  ctm.Items.Add(menuZoom);
                }

                if (Dashboard.HighlightedItem.RhinoGuids != null && Dashboard.HighlightedItem.RhinoGuids.Count > 0)
                {
                  var menu_01 = new ToolStripMenuItem("Select Rhino objects");
                  menu_01.Image = Resources.Icons.select;
                  menu_01.Click += menuSelect_OnClick;
                  ctm.Items.Add(menu_01);
                }

                if (Dashboard.HighlightedItem.AssociatedGeometry?.Count > 0)
                {
                  var menu_02 = new ToolStripMenuItem("Bake Associated Geometry");
                  menu_02.Image = Resources.Icons.bake;
                  menu_02.Click += menuBakeAssociatedGeometry;
                  ctm.Items.Add(menu_02);
                }

                var menu_03 = new ToolStripMenuItem("Bake a 3d dashboard");
                menu_03.ToolTipText = "In order to included nested items, you'd have to expand those items manually yourself first!";
                menu_03.Image = Resources.Icons.DashboardItem;
                menu_03.Click += menuBakeDashboard;
                ctm.Items.Add(menu_03);


                var menu_04 = new ToolStripMenuItem("Bake Description 2d");
                menu_04.ToolTipText = "Bake the desctiption in this dashboard item";
                menu_04.Click += menuBakeDescription;
                ctm.Items.Add(menu_04);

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
                  if (menuExpandCollapse.DropDownItems.Count > 0) menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menu_05 = new ToolStripMenuItem("Collapse children");
                  menu_05.Click += menuCollapseChildren_OnClick;

                  var menu_06 = new ToolStripMenuItem("Expand children");
                  menu_06.Click += menuExpandChilren_OnClick;

                  menuExpandCollapse.DropDownItems.Add(menu_05);
                  menuExpandCollapse.DropDownItems.Add(menu_06);

                  var menu_07 = new ToolStripMenuItem("Expand children of siblings");
                  menu_07.ToolTipText = "Was Cousins?";
                  menu_07.Click += menuExpandChildrenOfSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menu_07);
                }

                if (Dashboard.SelectedItem.GetSiblings().Any(di => !di.ShowChildren && di.Children != null && di.Children.Count > 0))
                {
                  if (menuExpandCollapse.DropDownItems.Count > 0) menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menu_08 = new ToolStripMenuItem("Expand this and siblings");
                  menu_08.Click += menuExpandSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menu_08);
                }

                if (Dashboard.SelectedItem.GetSiblings().Any(di => di.ShowChildren && di.Children != null && di.Children.Count > 0))
                {
                  if (menuExpandCollapse.DropDownItems.Count > 0
                      && menuExpandCollapse.DropDownItems[menuExpandCollapse.DropDownItems.Count - 1].GetType() != typeof(ToolStripSeparator))
                    menuExpandCollapse.DropDownItems.Add(new ToolStripSeparator());

                  var menu_09 = new ToolStripMenuItem("Collapse this and siblings");
                  menu_09.Click += menuCollapseSiblings_OnClick;
                  menuExpandCollapse.DropDownItems.Add(menu_09);
                }

                if (menuExpandCollapse.DropDownItems.Count > 0)
                  ctm.Items.Add(menuExpandCollapse);


                if (Dashboard.HighlightedItem.Component != null)
                {
                  var menu_011 = new ToolStripMenuItem("Select in Grasshopper");
                  menu_011.Click += menuSelectGH_OnClick;
                  menu_011.Image = Resources.Icons.Extend;
                  ctm.Items.Add(menu_011);
                }

                ctm.Items.Add(new ToolStripSeparator());
                var menuExportItem = new ToolStripMenuItem("Export to pdf/xls/json...");
                menuExportItem.Image = Resources.Icons.Save;
                menuExportItem.Click += menuExportObjects;
                ctm.Items.Add(menuExportItem);

                // right click menu items of selected items
                if (Dashboard.HighlightedItem.RightClickMenuItems != null && Dashboard.HighlightedItem.RightClickMenuItems.Count > 0)
                {
                  ctm.Items.Add(new ToolStripSeparator());
                  foreach (var item in Dashboard.HighlightedItem.RightClickMenuItems)
                  {
                    if (item.Key.EndsWith("_ON"))
                    {
                      var firstName = item.Key.Substring(0, item.Key.Length - 3);
                      var videMenu = new ToolStripMenuItem(firstName);

                      // Create ON menu
                      var onMenu = new ToolStripMenuItem($"True");
                      onMenu.Click += (s, ev) => { item.Value.Invoke(item.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                      videMenu.DropDownItems.Add(onMenu);

                      // Create OFF menu if it exists
                      if (Dashboard.HighlightedItem.RightClickMenuItems.Any(i => i.Key == firstName + "_OFF"))
                      {
                        var itemOff = Dashboard.HighlightedItem.RightClickMenuItems.First(i => i.Key == firstName + "_OFF");
                        var offMenu = new ToolStripMenuItem("False");
                        offMenu.Click += (s, ev) => { itemOff.Value.Invoke(itemOff.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                        videMenu.DropDownItems.Add(offMenu);
                      }

                      ctm.Items.Add(videMenu);
                    }
                    else if (!item.Key.EndsWith("_OFF") || !Dashboard.HighlightedItem.RightClickMenuItems.Keys.Contains($"{item.Key.Substring(0, item.Key.Length - 4)}_ON"))
                    {
                      var sup = new ToolStripMenuItem(item.Key);
                      sup.Click += (s, ev) => { item.Value.Invoke(item.Value, new DashboardItem.DashboardItemEventArgs(Dashboard.HighlightedItem)); };
                      ctm.Items.Add(sup);
                    }
                  }
                }

                var vp = e.View.ActiveViewport;
                ctm.Show(vp.ClientToScreen(e.ViewportPoint));

                break;
            }

            if (Dashboard.ShowAllViewPorts)
              Doc.Views.Redraw();
            else
              Doc.Views.ActiveView.Redraw();
          }
      base.OnMouseDown(e);
    }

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

    private void menuHideGH_OnClick(object sender, EventArgs e)
    {
      if (Component != null)
      {
        Component.Hidden = true;
        Dashboard.Enabled = false;
        Grasshopper.Instances.ActiveCanvas?.Refresh();
        Rhino.RhinoDoc.ActiveDoc.Views.Redraw();
        Doc.Views.ActiveView.Redraw();
      }


    }

    private void menuBakeAssociatedGeometry(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.BakeRhinoGeometries();
      Doc.Views.Redraw();
    }

    private void menuBakeDashboard(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.BakeLegend(Dashboard, true);
      Doc.Views.Redraw();
    }

    private void menuBakeDescription(object sender, EventArgs e)
    {
      Dashboard.HighlightedItem?.BakeDescription();
      Doc.Views.Redraw();
    }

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

    public void menuExpandChilren_OnClick(object sender, EventArgs e)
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
    public void menuExportObjects(object sender, EventArgs e)
    {
      if (Dashboard.SelectedItem != null)
      {
        DashboardExport.ExportDashboardItemDialog(Dashboard.SelectedItem);
      }
    }

    protected override void OnMouseDoubleClick(Rhino.UI.MouseCallbackEventArgs e)
    {
      if (Dashboard != null)
        if (Dashboard.IsMouseInside(e.ViewportPoint.X, e.ViewportPoint.Y))
        {
          e.Cancel = true;
          if (Dashboard.SelectedItem != null)
          {
            Dashboard.SelectedItem.ShowChildren = !Dashboard.SelectedItem.ShowChildren;
            if (Dashboard.ShowAllViewPorts)
              Doc.Views.Redraw();
            else
              Doc.Views.ActiveView.Redraw();
          }
        }

      base.OnMouseDoubleClick(e);
    }
    public void SetLogo(Dashboard.LogoDisplay logo)
    {
      Dashboard.Logo = logo;
      if (Component != null && Component is Components.GH_Dashboard_Show comp)
      {
        comp.LogoDisplay = logo;
      }

      Doc.Views.ActiveView.Redraw();
    }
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
          if (!Dashboard.UseOverlayChannel.GetValueOrDefault())
          {
            Dashboard.UseOverlayChannel = true;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        case Dashboard.DrawChannel.Foreground:
          if (Dashboard.UseOverlayChannel.GetValueOrDefault(true))
          {
            Dashboard.UseOverlayChannel = false;
            RhinoDoc.ActiveDoc.Views.Redraw();
          }
          break;
        default:
          break;
      }

      if (Component != null && Component is Components.GH_Dashboard_Show comp)
      {
        comp.DrawChannel = channel;
      }
    }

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

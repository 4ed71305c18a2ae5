/*
 * Handles Rhino viewport mouse events for a dashboard drawn in the viewport, turning them into
 * highlight, pin, menu and expand/collapse changes. OnMouseMove recomputes the dashboard's
 * highlighted item from the cursor and redraws when the highlight changes or the pin under the
 * cursor needs updating. OnMouseDown and OnMouseDoubleClick act on the highlighted or selected
 * item and cancel the event when the cursor is inside the dashboard. Right-clicks build a menu
 * through DashboardMenuBuilder, whose logo and channel entries call back into SetLogo, SetOverlay
 * and SetOverlay3d here. Those setters change the Dashboard and mirror the choice onto the
 * component when it implements IGH_Dashboard_Show.
 */
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RENLAVIA.CorePublic.Dashboards
{
    public class DashboardMouseCallback : MouseCallback
    {
        public Point Point { get; set; }
        public Grasshopper.Kernel.IGH_Component Component { get; set; }
        public string HoverViewportName { get; set; }
        public Dashboard Dashboard { get; set; }

        private Rhino.RhinoDoc rhinoActiveDoc; //cache our doc because Revit tries to change things
        /// <summary>
        /// The first access stores Rhino's active document, and every later access returns that
        /// same document even if the active one changes.
        /// </summary>
        private Rhino.RhinoDoc RhinoActiveDoc
        {
            get
            {
                if (rhinoActiveDoc == null) rhinoActiveDoc = Rhino.RhinoDoc.ActiveDoc;
                return rhinoActiveDoc;
            }
        }
        public DashboardMouseCallback()
        {
            Enabled = true;
        }
        /// <summary>
        /// Reading RhinoActiveDoc here fixes the cached document at construction rather than at the
        /// first mouse event. Unlike the parameterless constructor, this one leaves Enabled as it
        /// is.
        /// </summary>
        public DashboardMouseCallback(Dashboard dashboard)
        {
            rhinoActiveDoc = RhinoActiveDoc;
            Dashboard = dashboard;
        }
        /// <summary>
        /// Set on entering a viewport and cleared by the next mouse down, which first does one full
        /// redraw.
        /// </summary>
        bool _changedViewport = false;
        protected override void OnMouseEnter(MouseCallbackEventArgs e)
        {
            if (e.View?.ActiveViewport != null)
            {
                HoverViewportName = e.View.ActiveViewport.Name;
            }
            _changedViewport = true;
        }
        protected override void OnMouseMove(MouseCallbackEventArgs e)
        {
            // With no dashboard the callback switches itself off and logs the fact.
            if (Dashboard == null)
            {
                Enabled = false;
                Dashboard.WL("Mousehandler Disabled, no dashboards");
                return;
            }
            if (Component != null)
            {
                // A locked or hidden component also disables the callback; this is how the menu's
                // Hide entry ends mouse handling.
                if (Component.Locked || Component.Hidden)
                {
                    Enabled = false;
                    return;
                }
            }
            Point = e.ViewportPoint;

            // The previous highlight is captured before ResetHighlights and UpdateHighlightedItem
            // so the recomputed state can be compared with it. The block also runs when the cursor
            // is outside but something is still highlighted, so that highlight is recomputed too.
            var _highlightedItem = Dashboard.HighlightedItem; //current state 
            var _highlightedTarget = Dashboard.HighlightedTarget;
            if (Dashboard.IsMouseInside(Point.X, Point.Y) || _highlightedItem != null || _highlightedTarget!= null)
            {
                Dashboard.ResetHighlights();
                Dashboard.UpdateHighlightedItem(Point.X, Point.Y);
                // A change of either item or target redraws all views. If the item is unchanged,
                // all views are still redrawn while the cursor is over its pin and PinnedMouseOver
                // is set.
                if (_highlightedItem != Dashboard.HighlightedItem || _highlightedTarget != Dashboard.HighlightedTarget)
                {
                    RhinoActiveDoc.Views.Redraw();
                }
                else if (Dashboard.HighlightedItem != null)
                {
                    if (Dashboard.HighlightedItem.ContainsPin(Point.X, Point.Y) && Dashboard.HighlightedItem.PinnedMouseOver)
                    {
                        RhinoActiveDoc.Views.Redraw();
                    }
                }
            }
            else //not highlighted to no highlighted (reset)
            {
                // The redraw scope is all views when ShowAllViewPorts is set or the item has
                // associated geometry, and otherwise only the active view.
                if (Dashboard.HighlightedItem != null)
                {
                    Dashboard.ResetHighlights();
                    if (Dashboard.ShowAllViewPorts || Dashboard.HighlightedItem.AssociatedGeometry?.Count > 0)
                    {
                        RhinoActiveDoc.Views.Redraw();
                    }
                    else
                    {
                        RhinoActiveDoc.Views.ActiveView.Redraw();
                    }
                }
                else if (Dashboard.wasHighlighted)
                {
                    RhinoActiveDoc.Views.Redraw();
                }
            }

            //No specific redraw if highlighted
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseCallbackEventArgs e)
        {
            Point = e.ViewportPoint;
            // The first click after entering a viewport redraws all views once before the click is
            // handled.
            if (_changedViewport)
            {
                RhinoActiveDoc.Views.Redraw();
                _changedViewport = false;
            }
            if (Dashboard != null)
            {
                // Clicks are handled only inside the dashboard over a highlighted item. They are
                // cancelled so Rhino does not also process them.
                if (Dashboard.IsMouseInside(Point.X, Point.Y) && Dashboard.HighlightedItem != null)
                {
                    //stop event from propagating
                    e.Cancel = true;
                    switch (e.MouseButton)
                    {
                        case MouseButton.Left:
                            if (Dashboard.HighlightedItem != null && Dashboard.HighlightedItem.PinnedMouseOver)
                            {
                                // A left click flips the pin between Off and AlwaysOn; any mode
                                // other than Off becomes Off.
                                Dashboard.HighlightedItem.PinnedPreview = Dashboard.HighlightedItem.PinnedPreview == DashboardItem.PinPreviewMode.Off ? DashboardItem.PinPreviewMode.AlwaysOn : DashboardItem.PinPreviewMode.Off;
                            }
                            break;
                        case MouseButton.Right:
                            // The redraw callback uses Rhino's current active document rather than
                            // the cached one, and the refresh callback repaints the Grasshopper
                            // canvas. Passing false keeps the Hide entry whenever Component is
                            // set. An empty list shows no menu.
                            var descriptors = DashboardMenuBuilder.Build(
                                Dashboard.HighlightedItem,
                                Component,
                                Dashboard,
                                () => Rhino.RhinoDoc.ActiveDoc?.Views?.Redraw(),
                                () => { Grasshopper.Instances.ActiveCanvas?.Refresh(); },
                                false);
                            if (descriptors.Count > 0)
                                EtoMenuRenderer.Render(descriptors).Show(Rhino.UI.RhinoEtoApp.MainWindow);
                            break;
                    }
                    // After either button, the redraw covers all views or only the active view,
                    // depending on ShowAllViewPorts.
                    if (Dashboard.ShowAllViewPorts)
                    {
                        RhinoActiveDoc.Views.Redraw();
                    }
                    else
                    {
                        RhinoActiveDoc.Views.ActiveView.Redraw();
                    }
                }
            }
            // The base handler runs in every case, including when the event was cancelled above.
            base.OnMouseDown(e);
        }
        /// <summary>
        /// These are event-handler forms of the bake actions. Each one acts on the highlighted
        /// item, leaves it alone when none is highlighted, and then redraws all views.
        /// </summary>
        private void menuBakeAssociatedGeometry(object sender, System.EventArgs e)
        {
            Dashboard.HighlightedItem?.BakeRhinoGeometries();
            RhinoActiveDoc.Views.Redraw();
        }
        private void menuBakeDashboard(object sender, System.EventArgs e)
        {
            Dashboard.HighlightedItem?.BakeLegend(Dashboard);
            RhinoActiveDoc.Views.Redraw();
        }
        private void menuBakeDescription(object sender, System.EventArgs e)
        {
            Dashboard.HighlightedItem?.BakeDescription();
            RhinoActiveDoc.Views.Redraw();
        }
        /// <summary>
        /// Exports SelectedItem rather than the HighlightedItem the bake handlers use, and does
        /// nothing without a selection.
        /// </summary>
        public void menuExportObjects(object sender, EventArgs e)
        {
            if (Dashboard.SelectedItem != null)
            {
                DashboardExport.ExportDashboardItemDialog(Dashboard.SelectedItem);
            }
        }

        /// <summary>
        /// A double-click inside the dashboard toggles whether the selected item's children are
        /// shown.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseCallbackEventArgs e)
        {
            if (Dashboard != null)
            {
                if (Dashboard.IsMouseInside(e.ViewportPoint.X, e.ViewportPoint.Y))
                {
                    e.Cancel = true; //when inside, stop event from propagating
                    if (Dashboard.SelectedItem != null)
                    {
                        Dashboard.SelectedItem.ShowChildren = !Dashboard.SelectedItem.ShowChildren;
                        if (Dashboard.ShowAllViewPorts)
                        {
                            RhinoActiveDoc.Views.Redraw();
                        }
                        else
                        {
                            RhinoActiveDoc.Views.ActiveView.Redraw();
                        }
                    }
                }
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Stores the logo on the dashboard and, when the component implements IGH_Dashboard_Show,
        /// on the component as well. Only the active view is redrawn here.
        /// </summary>
        public void SetLogo(Dashboard.LogoDisplay logo)
        {
            Dashboard.Logo = logo;
            if (Component != null)
            {
                if (Component is IGH_Dashboard_Show dashShow)
                {
                    dashShow.LogoDisplay = logo;
                }
            }
            RhinoActiveDoc.Views.ActiveView.Redraw();
        }
        /// <summary>
        /// UseOverlayChannel holds three states: null for Auto, true for Overlay and false for
        /// Foreground. Each case assigns a value and redraws all views only when the stored value
        /// differs. The component's DrawChannel is updated whatever the outcome.
        /// </summary>
        public void SetOverlay(Dashboard.DrawChannel channel)
        {
            switch (channel)
            {
                case Dashboard.DrawChannel.Auto:
                    if (Dashboard.UseOverlayChannel != null)
                    {
                        Dashboard.UseOverlayChannel = null;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                case Dashboard.DrawChannel.Overlay:
                    // The negation applies before the comparison, so this holds when the value is
                    // null or false, that is, not already Overlay.
                    if (!Dashboard.UseOverlayChannel.GetValueOrDefault() == true)
                    {
                        Dashboard.UseOverlayChannel = true;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                case Dashboard.DrawChannel.Foreground:
                    // A null value defaults to true here, so this holds for null or true, that is,
                    // not already Foreground. Example: with null stored, choosing Foreground
                    // stores false and redraws; with false stored, nothing changes.
                    if (Dashboard.UseOverlayChannel.GetValueOrDefault(true))
                    {
                        Dashboard.UseOverlayChannel = false;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                default:
                    break;
            }
            if (Component != null)
            {
                if (Component is IGH_Dashboard_Show dashShow)
                {
                    dashShow.DrawChannel = channel;
                }
            }
        }
        /// <summary>
        /// Follows the same three-state rules as SetOverlay, applied to UseOverlayChannel3d and the
        /// component's DrawChannel3d.
        /// </summary>
        public void SetOverlay3d(Dashboard.DrawChannel channel)
        {
            switch (channel)
            {
                case Dashboard.DrawChannel.Auto:
                    if (Dashboard.UseOverlayChannel3d != null)
                    {
                        Dashboard.UseOverlayChannel3d = null;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                case Dashboard.DrawChannel.Overlay:
                    if (!Dashboard.UseOverlayChannel3d.GetValueOrDefault() == true)
                    {
                        Dashboard.UseOverlayChannel3d = true;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                case Dashboard.DrawChannel.Foreground:
                    if (Dashboard.UseOverlayChannel3d.GetValueOrDefault(true))
                    {
                        Dashboard.UseOverlayChannel3d = false;
                        RhinoActiveDoc.Views.Redraw();
                    }
                    break;
                default:
                    break;
            }
            if (Component != null)
            {
                if (Component is IGH_Dashboard_Show dashShow)
                {
                    dashShow.DrawChannel3d = channel;
                }
            }
        }
    }

    /// <summary>
    /// Carries a sequence of Rhino object ids; the constructor stores the reference it is given.
    /// </summary>
    public class RhinoSelectionEventArgs : EventArgs
    {
        public RhinoSelectionEventArgs(IEnumerable<Guid> guids)
        {
            this.Guids = guids;
        }
        public IEnumerable<Guid> Guids { get; set; }
    }
}

/*
 * Turns a dashboard item, its Grasshopper component and the dashboard into a tree of
 * MenuDescriptor values for a right-click menu, without creating any UI objects. Build creates one
 * list and passes it through six Append helpers in a fixed order, and each helper adds its own
 * entries or nothing when its input is null or empty. Every menu action closes over the objects
 * passed to Build. After changing state, an action calls the redrawViewports and refreshUi
 * callbacks, either of which may be null. Item-defined RightClickMenuItems come last, with paired
 * _ON/_OFF keys merged into one True/False submenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENLAVIA.CorePublic.Dashboards
{
    /// <summary>
    /// Pure data builder for the dashboard right-click context menu. Callbacks return plain
    /// <see cref="MenuDescriptor"/> instances; no WinForms menu implementation types are created
    /// here. Sections retain the original grouped ordering: Logo, DrawChannels,
    /// Pin/Zoom/Select, Bake, Expand/Collapse, Component actions (Select in Grasshopper/Export),
    /// then trailing item.RightClickMenuItems additions.
    /// </summary>
    public static class DashboardMenuBuilder
    {
        /// <summary>
        /// Returns the top-level entries, and the order of the helper calls below is the order on
        /// screen. The helpers test item, component and dashboard for null before dereferencing
        /// them. isEtoMode only affects whether the Hide entry is offered.
        /// </summary>
        public static IReadOnlyList<MenuDescriptor> Build(
            DashboardItem item,
            Grasshopper.Kernel.IGH_Component component,
            Dashboard dashboard,
            Action redrawViewports,
            Action refreshUi,
            bool isEtoMode = false)
        {
            // One list is shared by every helper, and helpers only ever append to it, so earlier
            // sections stay first.
            var sections = new List<MenuDescriptor>();

            AppendLogoSection(sections, dashboard, redrawViewports);
            AppendDrawChannelsSection(sections, dashboard, redrawViewports);
            AppendHidePinZoomSelectSection(sections, item, component, redrawViewports, refreshUi, isEtoMode);
            AppendBakeSection(sections, item, dashboard, redrawViewports);
            AppendExpandCollapseSection(sections, item, redrawViewports, refreshUi);
            AppendGrasshopperExportSection(sections, item, component);

            return sections;
        }

        /// <summary>
        /// Logo choices appear only when Setup.ConfigCorePublic.IsLINK() is true and a dashboard
        /// exists. The boolean passed with each entry compares the current logo with that entry's
        /// value; it is evaluated once, when the menu is built, not when it is clicked.
        /// </summary>
        private static void AppendLogoSection(
            List<MenuDescriptor> sections,
            Dashboard dashboard,
            Action redrawViewports)
        {
            if (!Setup.ConfigCorePublic.IsLINK() || dashboard == null)
                return;

            // None is also flagged for any Logo value ordered at or below LogoDisplay.None, not
            // only one equal to it.
            sections.Add(MenuDescriptor.Sub("Logo...",
                MenuDescriptor.Item("None",
                    () =>
                    {
                        // SetLogo copies the value onto the component too and redraws the active
                        // view; redrawViewports then redraws through the caller's callback.
                        dashboard.MouseCallback.SetLogo(Dashboard.LogoDisplay.None);
                        redrawViewports?.Invoke();
                    },
                    dashboard.Logo <= Dashboard.LogoDisplay.None),
                MenuDescriptor.Item("White",
                    () =>
                    {
                        dashboard.MouseCallback.SetLogo(Dashboard.LogoDisplay.White);
                        redrawViewports?.Invoke();
                    },
                    dashboard.Logo == Dashboard.LogoDisplay.White),
                MenuDescriptor.Item("Black",
                    () =>
                    {
                        dashboard.MouseCallback.SetLogo(Dashboard.LogoDisplay.Black);
                        redrawViewports?.Invoke();
                    },
                    dashboard.Logo == Dashboard.LogoDisplay.Black)));
        }

        /// <summary>
        /// Builds two submenus over the same three-state setting, one for the 2D dashboard
        /// (UseOverlayChannel) and one for 3D previews (UseOverlayChannel3d). In both, null means
        /// Auto, true means Overlay and false means Foreground, matching how SetOverlay and
        /// SetOverlay3d store them.
        /// </summary>
        private static void AppendDrawChannelsSection(
            List<MenuDescriptor> sections,
            Dashboard dashboard,
            Action redrawViewports)
        {
            if (dashboard == null)
                return;

            var overlayChannelSection = MenuDescriptor.Sub("Dashboard channel",
                MenuDescriptor.Item("Auto (Default)",
                    () =>
                    {
                        dashboard.MouseCallback.SetOverlay(Dashboard.DrawChannel.Auto);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel == null),
                MenuDescriptor.Item("Overlay",
                    () =>
                    {
                        dashboard.MouseCallback.SetOverlay(Dashboard.DrawChannel.Overlay);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel == true),
                MenuDescriptor.Item("Foreground (Hide in ViewCaptureToClipboard)",
                    () =>
                    {
                        dashboard.MouseCallback.SetOverlay(Dashboard.DrawChannel.Foreground);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel == false));

            var overlayChannelSection3d = MenuDescriptor.Sub("3D previews channel",
                MenuDescriptor.Item("Auto (Default)",
                    () =>
                    {
                        dashboard.MouseCallback.SetOverlay3d(Dashboard.DrawChannel.Auto);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel3d == null),
                MenuDescriptor.Item("Overlay",
                    () =>
                    {
                        dashboard.MouseCallback.SetOverlay3d(Dashboard.DrawChannel.Overlay);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel3d == true),
                MenuDescriptor.Item("PostDraw",
                    () =>
                    {
                        // This 3D entry is labelled PostDraw but selects DrawChannel.Foreground,
                        // which SetOverlay3d stores as false.
                        dashboard.MouseCallback.SetOverlay3d(Dashboard.DrawChannel.Foreground);
                        redrawViewports?.Invoke();
                    },
                    dashboard.UseOverlayChannel3d == false));

            // Both channel submenus are nested under a single DrawChannels... entry.
            sections.Add(MenuDescriptor.Sub("DrawChannels...", overlayChannelSection, overlayChannelSection3d));
        }

        /// <summary>
        /// Adds the Hide entry, the nested pin toggles and the Rhino-object actions, each only when
        /// there is something for it to act on.
        /// </summary>
        private static void AppendHidePinZoomSelectSection(
            List<MenuDescriptor> sections,
            DashboardItem item,
            Grasshopper.Kernel.IGH_Component component,
            Action redrawViewports,
            Action refreshUi,
            bool isEtoMode = false)
        {
            // The Hide entry is left out in Eto mode. The mouse-callback caller passes false, so
            // there it appears whenever a component is set. Hiding the component also makes
            // DashboardMouseCallback disable itself on its next mouse move, because that method
            // checks Component.Hidden.
            if (component != null && !isEtoMode)
            {
                sections.Add(MenuDescriptor.Item("Hide entire dashboard",
                    () =>
                    {
                        component.Hidden = true;
                        refreshUi?.Invoke();
                        redrawViewports?.Invoke();
                    }));
                    sections.Add(MenuDescriptor.Separator());
            }

            // Everything below needs an item; without one, the menu so far holds at most the Logo,
            // channel and Hide entries.
            if (item == null)
                return;

            if (item.Children.Count > 0)
            {
                // The turn-on entry is offered only if some item from GetAll(true) has associated
                // geometry and a pin mode other than AlwaysOn. It therefore never appears when
                // every item with geometry is already pinned AlwaysOn.
                if (item.GetAll(true).Any(i => i.AssociatedGeometry != null && i.AssociatedGeometry.Count > 0 && i.PinnedPreview != DashboardItem.PinPreviewMode.AlwaysOn))
                {
                        sections.Add(MenuDescriptor.Item("Turn on all nested pinning",
                            () =>
                            {
                                item.PinAllNested();
                                redrawViewports?.Invoke();
                            }));
                }
            }

            // The on and off entries are tested independently, so both can appear together.
            if (item.Children.Count > 0 && item.HasNestedPins())
            {
                    sections.Add(MenuDescriptor.Item("Turn off all nested pinning",
                        () =>
                        {
                            item.UnpinAllNested();
                            redrawViewports?.Invoke();
                        }));
            }

            // Zoom accepts either Rhino object ids or associated geometry; the Select entry below
            // needs the ids alone.
            if ((item.RhinoGuids != null && item.RhinoGuids.Count > 0) || item.AssociatedGeometry.Count > 0)
            {
                    sections.Add(MenuDescriptor.Item("Zoom in viewport",
                        () =>
                        {
                            item.ZoomToRhinoGeometries();
                        }));
            }

            if (item.RhinoGuids != null && item.RhinoGuids.Count > 0)
            {
                    sections.Add(MenuDescriptor.Item("Select Rhino objects",
                        () =>
                        {
                            item.SelectRhinoGeometries();
                            redrawViewports?.Invoke();
                        }));
            }
        }

        /// <summary>
        /// Bake Associated Geometry needs geometry, while the 3D dashboard and 2D description
        /// entries are added for every non-null item. BakeLegend receives the dashboard exactly as
        /// it was passed to Build.
        /// </summary>
        private static void AppendBakeSection(
            List<MenuDescriptor> sections,
            DashboardItem item,
            Dashboard dashboard,
            Action redrawViewports)
        {
            if (item == null)
                return;

            if (item.AssociatedGeometry?.Count > 0)
            {
                    sections.Add(MenuDescriptor.Item("Bake Associated Geometry",
                        () =>
                        {
                            item.BakeRhinoGeometries();
                            redrawViewports?.Invoke();
                        }));
            }

                sections.Add(MenuDescriptor.Item("Bake a 3d dashboard",
                    () =>
                    {
                        item.BakeLegend(dashboard);
                        redrawViewports?.Invoke();
                    }));

                sections.Add(MenuDescriptor.Item("Bake Description 2d",
                    () =>
                    {
                        item.BakeDescription();
                        redrawViewports?.Invoke();
                    }));
        }

        /// <summary>
        /// Collects the expand/collapse entries in a local list. That list becomes one submenu,
        /// preceded by a separator, only if something was collected.
        /// </summary>
        private static void AppendExpandCollapseSection(
            List<MenuDescriptor> sections,
            DashboardItem item,
            Action redrawViewports,
            Action refreshUi)
        {
            if (item == null)
                return;

            var expandChildren = new List<MenuDescriptor>();

            // The nested expand and collapse entries only require children to exist, whether or
            // not they are currently shown.
            if (item.Children.Count > 0)
            {
                    expandChildren.Add(MenuDescriptor.Item("Expand all nested",
                        () =>
                        {
                            item.ExpandAllNested();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
                    expandChildren.Add(MenuDescriptor.Item("Collapse all nested",
                        () =>
                        {
                            item.CollapseAllNested();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
            }

            // These child entries require the children to be shown right now. Each group after the
            // first is split off by a separator, added only when the list already has entries, so
            // the submenu never starts with one.
            if (item.Children.Count > 0 && item.ShowChildren)
            {
                if (expandChildren.Count > 0)
                    expandChildren.Add(MenuDescriptor.Separator());
                    expandChildren.Add(MenuDescriptor.Item("Collapse children",
                        () =>
                        {
                            item.CollapseChildren();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
                    expandChildren.Add(MenuDescriptor.Item("Expand children",
                        () =>
                        {
                            item.ExpandChildren();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
                    expandChildren.Add(MenuDescriptor.Item("Expand children of siblings",
                        () =>
                        {
                            item.ExpandChildrenOfSiblings();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
            }

            // Expand this and siblings appears when any sibling from GetSiblings(false) has
            // children that are not shown. Collapse this and siblings below uses the opposite
            // test, so both can appear.
            if (item.GetSiblings(false).Any(di => !di.ShowChildren && di.Children != null && di.Children.Count > 0))
            {
                if (expandChildren.Count > 0)
                    expandChildren.Add(MenuDescriptor.Separator());
                    expandChildren.Add(MenuDescriptor.Item("Expand this and siblings",
                        () =>
                        {
                            item.ExpandSiblings();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
            }

            if (item.GetSiblings(false).Any(di => di.ShowChildren && di.Children != null && di.Children.Count > 0))
            {
                // This group also checks that the last entry is not already a separator, so two
                // separators are never placed in a row.
                if (expandChildren.Count > 0 && !expandChildren.Last().IsSeparator)
                        expandChildren.Add(MenuDescriptor.Separator());
                    expandChildren.Add(MenuDescriptor.Item("Collapse this and siblings",
                        () =>
                        {
                            item.CollapseSiblings();
                            refreshUi?.Invoke();
                            redrawViewports?.Invoke();
                        }));
            }

            if (expandChildren.Count > 0)
            {
                    sections.Add(MenuDescriptor.Separator());
                    sections.Add(MenuDescriptor.Sub("Expand/Collapse...", expandChildren.ToArray()));
            }
        }

        /// <summary>
        /// Adds Select in Grasshopper and Export for the item, then the item's own
        /// RightClickMenuItems. The separator after the Grasshopper entry is added in every case,
        /// including when item is null.
        /// </summary>
        private static void AppendGrasshopperExportSection(
            List<MenuDescriptor> sections,
            DashboardItem item,
            Grasshopper.Kernel.IGH_Component component)
        {
            if (item?.Component != null)
            {
                    sections.Add(MenuDescriptor.Item("Select in Grasshopper",
                        () =>
                        {
                            item.SelectGrasshopperComponent();
                            // Repaints the active Grasshopper canvas, if there is one, so the new
                            // selection shows there.
                            Grasshopper.Instances.ActiveCanvas?.Refresh();
                        }));
            }

                sections.Add(MenuDescriptor.Separator());

            if (item != null)
            {
                    sections.Add(MenuDescriptor.Item("Export to pdf/xls/json...",
                        () => { DashboardExport.ExportDashboardItemDialog(item); }));
            }

            if (item?.RightClickMenuItems != null && item.RightClickMenuItems.Count > 0)
            {
                sections.Add(MenuDescriptor.Separator());
                // Turns each dictionary entry into a menu entry. A key ending in _ON becomes a
                // submenu named by the key without that suffix. Its True entry runs that handler,
                // and its False entry runs the matching _OFF handler if one exists. An _OFF key
                // whose _ON partner exists is skipped because it was used there. Every other key,
                // including an _OFF without a partner, becomes a plain entry under its full key.
                // Example: Grid_ON, Grid_OFF and Reset give a Grid submenu with True and False,
                // plus a Reset entry.
                foreach (var kvp in item.RightClickMenuItems)
                {
                    if (kvp.Key.EndsWith("_ON"))
                    {
                        // Length - 3 strips _ON, so Grid_ON becomes Grid; the _OFF test below
                        // strips four characters the same way.
                        var baseKey = kvp.Key.Substring(0, kvp.Key.Length - 3);
                        DashboardItem.DashboardEventHandler offHandler;
                        var capturedOn = kvp;
                        // Each click invokes the handler with itself as the sender and a new
                        // DashboardItemEventArgs wrapping the item.
                        var subChildren = new List<MenuDescriptor>
                        {
                            MenuDescriptor.Item("True",
                                () => capturedOn.Value(capturedOn.Value, new DashboardItem.DashboardItemEventArgs(item)))
                        };
                        if (item.RightClickMenuItems.TryGetValue(baseKey + "_OFF", out offHandler))
                            subChildren.Add(MenuDescriptor.Item("False",
                                () => offHandler(offHandler, new DashboardItem.DashboardItemEventArgs(item))));
                        sections.Add(MenuDescriptor.Sub(baseKey, subChildren.ToArray()));
                    }
                    else if (kvp.Key.EndsWith("_OFF") &&
                             item.RightClickMenuItems.ContainsKey(kvp.Key.Substring(0, kvp.Key.Length - 4) + "_ON"))
                    {
                        continue;
                    }
                    else
                    {
                        var capturedItem = kvp;
                        sections.Add(MenuDescriptor.Item(capturedItem.Key,
                            () => capturedItem.Value(capturedItem.Value, new DashboardItem.DashboardItemEventArgs(item))));
                    }
                }
            }
        }
    }
}

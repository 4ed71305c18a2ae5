/*
 * Builds an Eto context menu from menu descriptors, recursing so that nested descriptors become
 * submenus at any depth.
 */
using System.Collections.Generic;
using Eto.Forms;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Converts a list of MenuDescriptors into an Eto ContextMenu,
/// mapping each descriptor to an Eto menu item.
/// </summary>
public static class EtoMenuRenderer
{
    public static ContextMenu Render(IEnumerable<MenuDescriptor> descriptors)
    {
        var menu = new ContextMenu();
        foreach (var d in descriptors)
            menu.Items.Add(BuildItem(d));
        return menu;
    }

    private static MenuItem BuildItem(MenuDescriptor d)
    {
        if (d.IsSeparator)
            return new SeparatorMenuItem();

        // A descriptor with children becomes a submenu, and its own Click, check state and tooltip
        // are not used.
        if (d.Children != null && d.Children.Count > 0)
        {
            var sub = new SubMenuItem { Text = d.Label };
            foreach (var child in d.Children)
                sub.Items.Add(BuildItem(child));
            return sub;
        }

        // Checked state is shown as a check-mark prefix on the label rather than as an Eto check
        // item.
        var item = new ButtonMenuItem { Text = d.IsChecked ? "✓ " + d.Label : d.Label };
        if (d.Click != null)
            item.Click += (_, _) => d.Click();
        if (!string.IsNullOrEmpty(d.Tooltip))
            item.ToolTip = d.Tooltip;
        return item;
    }
}

using System;
using System.Collections.Generic;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Descriptor for a dashboard context menu item.
/// Submenu items use <see cref="Children"/>. Set <see cref="IsSeparator"/> to
/// mark a separator line between groups.
/// </summary>
public sealed record MenuDescriptor(
    string Label,
    Action Click = null,
    IReadOnlyList<MenuDescriptor> Children = null,
    bool IsChecked = false,
    bool IsSeparator = false,
    string Tooltip = null)
{
    /// <summary>
    /// Separators carry no click action and no children.
    /// </summary>
    public static MenuDescriptor Separator() => new("", IsSeparator: true);
    /// <summary>
    /// With no children this stores an empty array, not null; a caller-passed array is kept by
    /// reference, so later edits to it show through.
    /// </summary>
    public static MenuDescriptor Sub(string label, params MenuDescriptor[] children) =>
        new(label, Children: children);
    public static MenuDescriptor Item(string label, Action click, bool isChecked = false) =>
        new(label, Click: click, IsChecked: isChecked);
}

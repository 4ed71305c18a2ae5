using System.Windows.Forms;

namespace RENLAVIA.CorePublic.ContextMenuHelper;

/// <summary>
/// A labelled drop-down for Grasshopper context menus; calls back with the chosen index.
/// </summary>
public class ToolStripComboBoxWithLabel : ToolStripControlHost
{
    public ComboBoxWithLabel ComboboxControl => (ComboBoxWithLabel)Control;

    public ToolStripComboBoxWithLabel(string label, string[] items, Action<int> onSelected, int selectedIndex)
        : base(new ComboBoxWithLabel(label, items, selectedIndex))
    {
        ComboboxControl.Control.SelectedIndexChanged += (s, e) => onSelected(ComboboxControl.Control.SelectedIndex);
    }

    public class ComboBoxWithLabel : Panel
    {
        public Label Label { get; }
        public ComboBox Control { get; }

        public ComboBoxWithLabel(string label, string[] items, int selectedIndex)
        {
            Font = System.Drawing.SystemFonts.MenuFont; // the menu's font, so the label is measured as it is shown
            Size = new System.Drawing.Size(220, 24);
            Label = new Label { Text = label, AutoSize = true, Location = new System.Drawing.Point(2, 4) };
            Control = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new System.Drawing.Point(90, 1) };
            Control.Items.AddRange(items);
            Control.SelectedIndex = Math.Min(selectedIndex, items.Length - 1);
            Controls.Add(Label);
            Controls.Add(Control);
        }
    }
}

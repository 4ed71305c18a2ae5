/*
 * Holds one named target value on a dashboard item's bar, along with the screen rectangle of its
 * tick and its hover flag for hit testing. Digits and units come from the Parent item. The
 * rectangle, highlight and parent are left out of JSON.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.Json.Serialization;
using RENLAVIA.CorePublic.Extensions;

namespace RENLAVIA.CorePublic.Dashboards
{
	[Serializable]
	public class DashboardTarget
	{
		public string Name { get; set; } = string.Empty;

		public string Description { get; set; } = string.Empty;

		public double Value { get; set; } // actual value

        /// <summary>
        /// Without a parent, zero digits are used.
        /// </summary>
        public string ValueFormatted => StringHelper.GetFormattedValue(this.Value, Parent?.Digits ?? 0);

		[JsonIgnore]
		public string Units => Parent?.Units ?? "";

		[JsonIgnore]
		public Rectangle Rectangle { get; set; } // the dimensions of the target tick on the dashboard bar

	    [JsonIgnore]
	    public bool IsHighlighted { get; set; } // whether to highlight under mouse hover

	    [JsonIgnore]
	    public DashboardItem? Parent { get; set; }
        
		public override string ToString()
        {
            return $"{nameof(DashboardTarget)}: {Name}, {ValueFormatted} {Units}";
        }

        public DashboardTarget(double value) 
        { this.Value = value; }

        // a detached copy: the parent is set by the item it is given to
        public DashboardTarget Duplicate() => new DashboardTarget(this.Value) { Name = this.Name, Description = this.Description };

        
        /// <summary>
        /// Hit test against the tick rectangle; the default empty rectangle contains no point.
        /// </summary>
        public bool Contains (in int mouseX, in int mouseY) 
        { return this.Rectangle.Contains(mouseX, mouseY); }

        
        public DashboardTarget (string? name, double value) : this(value)
        { 
            // An empty or null name is stored as null rather than the empty-string default.
            this.Name = string.IsNullOrEmpty(name) ? null! : name;
        }

        /// <summary>
        /// JSON deserialization goes through this constructor; Parent is not read back and must be
        /// set by the owning item.
        /// </summary>
        [JsonConstructor]
        public DashboardTarget(string? name, string? description, double value)
            : this(name, value)
        {
            this.Description = string.IsNullOrEmpty(description) ? null! : description;
        }
    }
}

// Stand-in for Grasshopper (Rhino's plug-in host, not served by any registry): the canvas on which the
// host shows its document, the attributes that lay out and paint each object on it, the skin's palettes,
// and the mouse events it hands to objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI
{
    /// <summary>
    /// Empty in this stub, whereas Grasshopper's GH_CanvasMouseEvent carries the event's details,
    /// such as where on the canvas it happened and which button was pressed.
    /// </summary>
    public class GH_CanvasMouseEvent
    {
    }
}

namespace Grasshopper.GUI.Canvas
{
    using Grasshopper.Kernel;

    public enum GH_ObjectResponse
    {
        Ignore, Capture, Release, Handled
    }

    public enum GH_CanvasChannel
    {
        Wires, Objects
    }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill)
        {
            Fill = fill;
            Edge = ControlPaint.Dark(fill, 0.5f);
            Text = fill.GetBrightness() < 0.4f ? Color.White : Color.Black;
        }

        public Color Fill { get; }
        public Color Edge { get; }
        public Color Text { get; }
    }

    /// <summary>The palettes objects are painted with (normal or preview-hidden, standard or selected).</summary>
    public static class GH_Skin
    {
        public static GH_PaletteStyle palette_normal_standard = new GH_PaletteStyle(Color.FromArgb(200, 200, 200));
        public static GH_PaletteStyle palette_normal_selected = new GH_PaletteStyle(Color.FromArgb(120, 200, 80));
        public static GH_PaletteStyle palette_hidden_standard = new GH_PaletteStyle(Color.FromArgb(150, 150, 150));
        public static GH_PaletteStyle palette_hidden_selected = new GH_PaletteStyle(Color.FromArgb(80, 140, 60));
    }

    /// <summary>Shows a document: lays out unplaced objects by wire depth, paints wires then objects through
    /// their attributes; a left click selects, a right click opens the object's context menu.</summary>
    public class GH_Canvas : Control
    {
        private GH_Document m_document;

        public GH_Canvas()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(212, 208, 200);
        }

        public GH_Document Document
        {
            get => m_document;
            set
            {
                if (m_document == value)
                {
                    return;
                }
                var old = m_document;
                m_document = value;
                old?.SetContext(GH_DocumentContext.Unloaded);
                value?.SetContext(GH_DocumentContext.Loaded);
                Instances.EnablePreview();
                Invalidate();
            }
        }

        internal Graphics Graphics { get; private set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_document == null)
            {
                return;
            }
            Graphics = e.Graphics;
            Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            var objects = m_document.Objects;
            // Grasshopper's canvas leaves each object where its pivot puts it, but this stub also
            // moves every object whose pivot is still empty into a column on every paint.
            Arrange(objects);
            foreach (var channel in new[] { GH_CanvasChannel.Wires, GH_CanvasChannel.Objects })
            {
                foreach (var obj in objects)
                {
                    obj.Attributes.RenderToCanvas(this, channel);
                }
            }
            Graphics = null;
        }

        // Objects nobody placed go in columns by how many wires lie upstream of them.
        private static void Arrange(IList<IGH_DocumentObject> objects)
        {
            var depth = new Dictionary<IGH_DocumentObject, int>();
            int Depth(IGH_DocumentObject obj)
            {
                if (!depth.TryGetValue(obj, out int d))
                {
                    depth[obj] = 0;
                    var upstream = (obj as GH_ActiveObject)?.Upstream() ?? Enumerable.Empty<IGH_DocumentObject>();
                    depth[obj] = d = upstream.Select(u => Depth(u) + 1).DefaultIfEmpty(0).Max();
                }
                return d;
            }
            float x = 30;
            foreach (var column in objects.GroupBy(Depth).OrderBy(g => g.Key))
            {
                column.ToList().ForEach(o => o.Attributes.PerformLayout());
                var placed = column.Where(o => o.Attributes.Pivot != PointF.Empty).ToList();
                float y = placed.Select(o => o.Attributes.Bounds.Bottom).DefaultIfEmpty(0).Max();
                foreach (var obj in column.Except(placed))
                {
                    obj.Attributes.Pivot = new PointF(x, y + 30);
                    obj.Attributes.PerformLayout();
                    y = obj.Attributes.Bounds.Bottom;
                }
                x += column.Max(o => o.Attributes.Bounds.Width) + 80;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var hit = m_document?.Objects.LastOrDefault(o => o.Attributes.Bounds.Contains(e.Location));
            if (e.Button == MouseButtons.Left)
            {
                foreach (var obj in m_document?.Objects ?? new IGH_DocumentObject[0])
                {
                    // With Ctrl held, the hit object joins the objects already selected, and Ctrl
                    // never deselects here, whereas in Grasshopper Shift adds to the selection and
                    // Ctrl removes from it.
                    obj.Attributes.Selected = obj == hit || (ModifierKeys == Keys.Control && obj.Attributes.Selected);
                }
                Invalidate();
            }
            else if (e.Button == MouseButtons.Right && hit != null)
            {
                var menu = new ContextMenuStrip();
                hit.AppendMenuItems(menu);
                menu.Show(this, e.Location);
            }
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        bool Selected { get; set; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
    }

    /// <summary>Lays out and paints one object: by default a capsule with its nickname and the wires into it.</summary>
    public class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        protected static readonly Font Font = new Font(FontFamily.GenericSansSerif, 8f);
        private static readonly Graphics Measurer = Graphics.FromImage(new Bitmap(1, 1));
        private PointF m_pivot;
        private bool m_layoutExpired = true;

        public GH_Attributes(T owner)
        {
            Owner = owner;
        }

        public T Owner { get; }
        public bool Selected { get; set; }
        public RectangleF Bounds { get; set; }

        public PointF Pivot
        {
            get => m_pivot;
            set
            {
                m_pivot = value;
                ExpireLayout();
            }
        }

        public void ExpireLayout() => m_layoutExpired = true;

        public void PerformLayout()
        {
            Layout();
            m_layoutExpired = false;
        }

        protected static float Measure(string text) => Measurer.MeasureString(text ?? string.Empty, Font).Width;

        protected virtual void Layout()
        {
            Bounds = new RectangleF(Pivot, new SizeF(Math.Max(50, Measure(Owner.NickName) + 16), 22));
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (m_layoutExpired)
            {
                PerformLayout();
            }
            Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires && Owner is IGH_Param param)
            {
                RenderWires(graphics, param);
            }
            else if (channel == GH_CanvasChannel.Objects)
            {
                RenderCapsule(graphics, Bounds);
                RenderText(graphics, Owner.NickName, Bounds, Palette.Text);
            }
        }

        /// <summary>The object's palette: preview-hidden or not, selected or not; grey when disabled, orange on
        /// warnings, red on errors.</summary>
        protected GH_PaletteStyle Palette
        {
            get
            {
                var active = Owner as IGH_ActiveObject;
                if (active?.Locked == true)
                {
                    return new GH_PaletteStyle(Color.FromArgb(170, 170, 170));
                }
                if (active?.RuntimeMessageLevel >= GH_RuntimeMessageLevel.Warning)
                {
                    return new GH_PaletteStyle(active.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? Color.FromArgb(200, 50, 40) : Color.FromArgb(250, 160, 40));
                }
                return Owner is IGH_PreviewObject preview && preview.Hidden
                    ? (Selected ? GH_Skin.palette_hidden_selected : GH_Skin.palette_hidden_standard)
                    : (Selected ? GH_Skin.palette_normal_selected : GH_Skin.palette_normal_standard);
            }
        }

        protected void RenderCapsule(Graphics graphics, RectangleF box)
        {
            var style = Palette;
            using (var path = new GraphicsPath())
            {
                float r = Math.Min(6, box.Height / 2);
                path.AddArc(box.Left, box.Top, 2 * r, 2 * r, 180, 90);
                path.AddArc(box.Right - 2 * r, box.Top, 2 * r, 2 * r, 270, 90);
                path.AddArc(box.Right - 2 * r, box.Bottom - 2 * r, 2 * r, 2 * r, 0, 90);
                path.AddArc(box.Left, box.Bottom - 2 * r, 2 * r, 2 * r, 90, 90);
                path.CloseFigure();
                using (var fill = new SolidBrush(style.Fill))
                using (var edge = new Pen(style.Edge, Selected ? 2 : 1))
                {
                    graphics.FillPath(fill, path);
                    graphics.DrawPath(edge, path);
                }
            }
        }

        protected static void RenderText(Graphics graphics, string text, RectangleF box, Color colour)
        {
            using (var brush = new SolidBrush(colour))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.DrawString(text ?? string.Empty, Font, brush, box, format);
            }
        }

        /// <summary>A curve from each source's right edge into the parameter's left edge.</summary>
        protected static void RenderWires(Graphics graphics, IGH_Param param)
        {
            var to = param.Attributes.Bounds;
            foreach (var source in param.Sources)
            {
                var from = source.Attributes.Bounds;
                var a = new PointF(from.Right, from.Top + from.Height / 2);
                var b = new PointF(to.Left, to.Top + to.Height / 2);
                float dx = Math.Max(30, Math.Abs(b.X - a.X) / 2);
                using (var pen = new Pen(Color.FromArgb(60, 60, 60), 2))
                {
                    graphics.DrawBezier(pen, a, new PointF(a.X + dx, a.Y), new PointF(b.X - dx, b.Y), b);
                }
            }
        }
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>A component: inputs listed on the left, outputs on the right, its nickname in between and its
    /// message underneath.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const float RowHeight = 20;

        public GH_ComponentAttributes(IGH_Component component) : base(component)
        {
        }

        protected override void Layout()
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float inWidth = inputs.Select(p => Measure(p.NickName) + 10).DefaultIfEmpty(8).Max();
            float outWidth = outputs.Select(p => Measure(p.NickName) + 10).DefaultIfEmpty(8).Max();
            float height = Math.Max(1, Math.Max(inputs.Count, outputs.Count)) * RowHeight;
            Bounds = new RectangleF(Pivot, new SizeF(inWidth + Measure(Owner.NickName) + 20 + outWidth, height));
            LayoutParams(inputs, Bounds.Left, inWidth);
            LayoutParams(outputs, Bounds.Right - outWidth, outWidth);
        }

        private void LayoutParams(List<IGH_Param> list, float x, float width)
        {
            for (int i = 0; i < list.Count; i++)
            {
                float h = Bounds.Height / list.Count;
                list[i].Attributes.Bounds = new RectangleF(x, Bounds.Top + i * h, width, h);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                Owner.Params.Input.ForEach(p => RenderWires(graphics, p));
                return;
            }
            RenderCapsule(graphics, Bounds);
            var text = Palette.Text;
            foreach (var param in Owner.Params.Input.Concat(Owner.Params.Output))
            {
                RenderText(graphics, param.NickName, param.Attributes.Bounds, text);
            }
            float left = Owner.Params.Input.Select(p => p.Attributes.Bounds.Right).DefaultIfEmpty(Bounds.Left).Max();
            float right = Owner.Params.Output.Select(p => p.Attributes.Bounds.Left).DefaultIfEmpty(Bounds.Right).Min();
            RenderText(graphics, Owner.NickName, RectangleF.FromLTRB(left, Bounds.Top, right, Bounds.Bottom), text);
            if (!string.IsNullOrEmpty(Owner.Message))
            {
                RenderText(graphics, Owner.Message, new RectangleF(Bounds.Left - 40, Bounds.Bottom, Bounds.Width + 80, 16), Color.Black);
            }
        }
    }
}

/*
 * Draws a dashboard row as a strip of adjacent bars, one per non-null entry in NestedItems, with
 * each bar's width scaled from that entry's Value, and maps mouse hits back to those bars.
 * DrawItem lays out the row and calls DrawBar once per bar right after setting tempBarWidth.
 * DrawBar appends each bar's rectangle to HitRectangles and advances horizontalOffset, so the hit
 * list follows the order of the non-null nested items. Contains relies on that order to turn a hit
 * index back into a nested item, and ResetHitRectangle collapses all these rectangles to
 * DefaultRectangle when the row or its parent is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace RENLAVIA.CorePublic.Dashboards
{
    [Serializable]
    public class DashboardItemPartitioned : DashboardItem
    {
        /// <summary>
        /// Entries may be null. Nulls are skipped when drawing and when mapping hit rectangles, but
        /// they still count toward the index check that decides which bars are shrunk in DrawItem.
        /// </summary>
        public List<DashboardItem> NestedItems { get; set; }
        /// <summary>
        /// Width in pixels of the bar about to be drawn. DrawItem sets it right before each DrawBar
        /// call, and DrawBar takes its width from nowhere else.
        /// </summary>
        private int tempBarWidth;
        /// <summary>
        /// Running x offset of the next bar within the row. It is reset to zero at the start of
        /// each DrawItem and grown by DrawBar.
        /// </summary>
        private int horizontalOffset;

        /// <summary>
        /// Collapses every hit rectangle, this row's own rectangle and, recursively, all children's
        /// rectangles to DefaultRectangle, so rectangles left over from an earlier frame can't be
        /// hit while the row is hidden.
        /// </summary>
        public override void ResetHitRectangle()
        {
            if (HitRectangles != null)
            {
                for (int i = 0; i < HitRectangles.Count; i++)
                {
                    HitRectangles[i] = DefaultRectangle;
                }
            }

            Rectangle = DefaultRectangle;

            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.ResetHitRectangle();
                }
            }
        }

        /// <summary>
        /// Holds one rectangle per drawn bar and is rebuilt in every DrawItem call; index k belongs
        /// to the k-th non-null entry of NestedItems.
        /// </summary>
        public List<System.Drawing.Rectangle> HitRectangles { get; set; } = new List<System.Drawing.Rectangle>();
        public DashboardItemPartitioned() : base()
        {
        }
        /// <summary>
        /// Builds a partitioned copy of another item, where each argument that is null or an empty
        /// string falls back to the source item's value. Because of that rule, name, description
        /// and units can't be set to an empty string through this method.
        /// </summary>
        public static DashboardItemPartitioned FromAnother(DashboardItem inheritedItem,
            string name = "", 
            string description = "",
            double? minValue = null,
            double? maxValue = null,
            double? value = null,
            bool? showChildren = null,
            System.Drawing.Color? color = null,
            System.Drawing.Color? textColor = null,
            int? priority = null,
            DashboardItem parent = null,
            List<IGH_GeometricGoo> geometries = null,
            List<Guid> guids = null,
            int? digits = null,
            bool? showMouseOverLine = null,
            bool? showValueInName = null,
            string units = "")
        {
            var newItem = new DashboardItemPartitioned();
            newItem.Name = string.IsNullOrEmpty(name) ? inheritedItem.Name : name;
            newItem.Description = string.IsNullOrEmpty(description) ? inheritedItem.Description : description;
            newItem.Value = value ?? inheritedItem.Value;
            newItem.MinValue = minValue ?? inheritedItem.MinValue;
            newItem.MaxValue = maxValue ?? inheritedItem.MaxValue;
            newItem.Color = color ?? inheritedItem.Color;
            newItem.TextColor = textColor ?? inheritedItem.TextColor;
            newItem.Priority = priority ?? inheritedItem.Priority;
            newItem.ShowChildren = showChildren ?? inheritedItem.ShowChildren;
            newItem.Parent = parent ?? inheritedItem.Parent;
            newItem.AssociatedGeometry = geometries ?? inheritedItem.AssociatedGeometry;
            newItem.ShowValueInName = showValueInName ?? inheritedItem.ShowValueInName;
            newItem.ShowMouseOverLine = showMouseOverLine ?? inheritedItem.ShowMouseOverLine;
            newItem.Digits = digits ?? inheritedItem.Digits;
            newItem.Units = string.IsNullOrEmpty(units) ? inheritedItem.Units : units;
            newItem.PinnedPreview = inheritedItem.PinnedPreview;

            // When the source caps min/max, the range is widened to include Value. For example,
            // Value 12 with MinValue 0 and MaxValue 10 gives MaxValue 12.
            if (inheritedItem.CapMinMax == true)
            {
                newItem.MinValue = newItem.Value < newItem.MinValue ? newItem.Value : newItem.MinValue;
                newItem.MaxValue = newItem.Value > newItem.MaxValue ? newItem.Value : newItem.MaxValue;
            }
            // Only an explicitly passed parent receives the new item as a child and sets its
            // depth; a parent inherited from the source item is assigned but not linked.
            if (parent != null)
            {
                parent.Children.Add(newItem);
                newItem.NestedDepth = parent.NestedDepth + 1;
            }
            // Targets are duplicated one by one, so the copy holds its own target objects instead
            // of the source's.
            if (inheritedItem.Targets.Count > 0)
            {
                newItem.Targets = inheritedItem.Targets.Select(t => t.Duplicate()).ToList();
            }
            return newItem;
        }
        /// <summary>
        /// selectedItem is always this row. Inside the row's rectangle the result is true even when
        /// no bar is hit, with hoveredItem left null; a hit on bar i picks the i-th non-null nested
        /// item, matching the order in which DrawBar filled HitRectangles. Outside the row, only
        /// the pin mark makes the row itself the hovered item.
        /// </summary>
        public override bool Contains(in int mouseX, in int mouseY, out DashboardItem hoveredItem, out DashboardItem selectedItem)
        {
            hoveredItem = null;
            selectedItem = this;

            if (Rectangle.Contains(mouseX, mouseY) && HitRectangles != null)
            {
                for (int i = 0; i < HitRectangles.Count; i++)
                {
                    if (HitRectangles[i].Contains(mouseX, mouseY))
                    {
                        hoveredItem = NestedItems.Where(it => it != null).ElementAt(i);
                        return true;
                    }
                }
                return true;
            }

            if (pinObjectRectangle.Contains(mouseX, mouseY))
            {
                hoveredItem = this;
                return true;
            }

            return false;
        }
        public override void DrawItem(ref Point2d anchor, Dashboard dashboard, Rhino.Display.DisplayPipeline dp, int indentOffset = 0)
        {
            if (Rhino.RhinoDoc.ActiveDoc.Views.ActiveView == null)
            {
                return;
            }

            // The counter is incremented on every call, even when wrapping. A row goes below the
            // previous one while the item limit is not reached and it still fits 30 pixels above
            // the active view's bottom; otherwise it starts a new column at the dashboard's top.
            if (dashboard.drawnItemsOnTheScreenCounter++ < dashboard.MaxItems &&
                anchor.Y + dashboard._lineHeight + dashboard._padding < Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ScreenRectangle.Height - 30)
            {
                dashboard._height += dashboard._lineHeight + dashboard._padding;
                anchor.Y += dashboard._lineHeight + dashboard._padding;
            }
            else
            {
                anchor.X += dashboard._widthPerColumn + dashboard.ColumnSpacing;
                anchor.Y = dashboard.Y + dashboard._lineHeight + dashboard._padding;
                dashboard.columnCount++;
            }

            var itemWidth = dashboard._widthPerColumn - indentOffset;
            Rectangle = new System.Drawing.Rectangle((int)(anchor.X + indentOffset), (int)anchor.Y, itemWidth, dashboard._lineHeight);
            var mcb = dashboard.MouseCallback;
            var isViewportActive = dp.Viewport.Name == mcb.HoverViewportName;
            bool isSelected = dashboard.SelectedItem == this;
            // The highlight replaces the row color only in the viewport the mouse is over, so
            // other viewports keep the plain color.
            var backgroundColor = isSelected && isViewportActive
                ? System.Drawing.Color.FromArgb(230, 225, 225, 225)
                : Color;

            // Without nested items, only the layout position and Rectangle are updated; nothing is
            // drawn and children are skipped.
            if (NestedItems == null) return;
            double nestedItemsSum = NestedItems.Where(it => it != null).Select(it => it.Value).Sum();

            DrawBackgroundRectangle(anchor, dashboard, dp, indentOffset, backgroundColor, itemWidth);

            // Bars are sized against the width inside the frame.
            itemWidth -= dashboard._frame;
            horizontalOffset = 0;
            HitRectangles.Clear();
            var anchorX_tmp = anchor.X;
            for (int i = 0; i < NestedItems.Count; i++)
            {
                if (NestedItems[i] == null)
                {
                    continue;
                }

                var hoverMatch = dashboard.HighlightedItem == NestedItems[i];
                // With CapMinMax set, bars are scaled against the total of all values, so together
                // they fill the row. Otherwise they are scaled against MaxValue, or, if MaxValue
                // is negative, against the larger of the total and its absolute value. For
                // example, values 2, 3 and 5 with CapMinMax and 200 pixels give widths 40, 60 and
                // 100.
                this.tempBarWidth = (int)(((NestedItems[i].Value / (CapMinMax ? nestedItemsSum : (MaxValue < 0 ? Math.Max(nestedItemsSum, Math.Abs(MaxValue)) : MaxValue)))) * itemWidth);
                // Each bar but the last is shrunk by one pixel, and each later bar is moved one
                // pixel right. This leaves a one-pixel gap while later bars still start where the
                // unshrunk widths would put them.
                if (i > 0)
                {
                    anchor.X += 1;
                }
                if (i < NestedItems.Count - 1)
                {
                    tempBarWidth = tempBarWidth - 1;
                }

                DrawBar(anchor, dashboard, dp, indentOffset, hoverMatch && isViewportActive ? System.Drawing.Color.FromArgb(230, 225, 225, 225) : NestedItems[i].Color);
            }

            for (int i = 0; i < NestedItems.Count; i++)
            {
                if (NestedItems[i] == null)
                {
                    continue;
                }

                // Each non-null nested item gets its bar's rectangle. The index counts only the
                // non-null entries before it, because the hit list skips nulls.
                NestedItems[i].Rectangle = HitRectangles[NestedItems.Take(i).Count(it => it != null)];
            }

            // anchor is passed by reference, so its X is restored to keep the text, marks and
            // children aligned to the row's start rather than past the last bar.
            anchor.X = anchorX_tmp;

            DrawPinnedMark(in anchor, dashboard, dp, in indentOffset);
            DrawBarText(anchor, dashboard, dp, indentOffset);
            DrawExpandCross(anchor, dashboard, dp, indentOffset, isViewportActive, isSelected);

            // Children are indented by HorizontalOffset and may move anchor into new rows or
            // columns. Hidden children get their hit rectangles reset so clicks can't land on
            // them.
            if (ShowChildren)
            {
                foreach (var obj in Children)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    obj.DrawItem(ref anchor, dashboard, dp, indentOffset + dashboard.HorizontalOffset);
                }
                if (Children.Count > 0)
                {
                    anchor.Y += dashboard._padding * dashboard.ExtraPaddingAfterNested;
                }
            }
            else
            {
                foreach (var obj in Children)
                {
                    obj?.ResetHitRectangle();
                }
            }
        }

        /// <summary>
        /// Draws one bar inset by the frame and records it as the next hit rectangle.
        /// horizontalOffset grows by the full tempBarWidth while the drawn width is smaller by
        /// _frame, so neighbouring bars are separated by that margin.
        /// </summary>
        public override void DrawBar(Point2d anchor, Dashboard dashboard, Rhino.Display.DisplayPipeline dp, int indentOffset, System.Drawing.Color foregroundColor)
        {
            int width = tempBarWidth;
            var rect = new System.Drawing.Rectangle(
                (int)(anchor.X + indentOffset + dashboard._frame + horizontalOffset),
                (int)anchor.Y + dashboard._frame,
                width - dashboard._frame,
                dashboard._lineHeight - dashboard._frame * 2);

            dp.Draw2dRectangle(rect, System.Drawing.Color.Black, 0, foregroundColor);
            HitRectangles.Add(rect);
            horizontalOffset += width;
        }
    }
}

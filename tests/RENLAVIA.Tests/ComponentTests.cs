using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using RENLAVIA.CorePublic.Dashboards;
using Rhino.Geometry;
using Xunit;

namespace RENLAVIA.Tests
{
    public class ComponentTests
    {
        private static void Click(GH_Component component, string text)
        {
            var menu = new ContextMenuStrip();
            component.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == text).PerformClick();
        }

        [Fact]
        public void TargetComponentMakesATargetWithItsFormattedText()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var target = Host.Place(doc, "LINK Dashboard Target");
                target.Set("Name", "Goal");
                target.Set("Description", "by 2030");
                target.Set("Target", 80.4);
                doc.NewSolution(false);

                var made = target.Values<DashboardTarget>("Target").Single();
                Assert.Equal(("Goal", "by 2030", 80.4, "80"), (made.Name, made.Description, made.Value, made.ValueFormatted));
                Assert.Equal("Goal: 80 ", target.Message);
            });
        }

        [Fact]
        public void PropertiesComponentHandsItsInputsToTheProperties()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var set = Host.Place(doc, "LINK Dashboard Properties");
                var unset = Host.Place(doc, "LINK Dashboard Properties");
                var inputs = new Dictionary<string, object>
                {
                    ["_Name"] = "Main", ["_Width"] = 300, ["_Scale"] = 2.0, ["_FontSize"] = 14, ["_Padding"] = 4,
                    ["_LineHeight"] = 20, ["_HorizontalOffset"] = -10, ["_Frame"] = 3, ["_TextVerticalOffset"] = 2,
                    ["_All Viewports"] = true, ["_Show Targets"] = false, ["_Background Opacity"] = 0.8,
                    ["_ExtraPaddingAfterNested"] = 1.0, ["_BarFont"] = "Rubik", ["_TooltipFont"] = "Arial", ["_ShowPins"] = false,
                };
                foreach (var input in inputs)
                    set.Set(input.Key, input.Value);
                doc.NewSolution(false);

                var p = set.Values<DashboardProperties>("Properties").Single();
                Assert.Equal(inputs.Values, new object[] { p.Name, p.Width, p.Scale, p.FontSize, p.Padding, p.LineHeight, p.HorizontalOffset, p.Frame,
                    p.TextVerticalOffset, p.ShowAllViewPorts, p.ShowTargets, p.BackgroundOpacity, p.ExtraPaddingAfterNested, p.FontBar, p.FontDescription, p.ShowPinObjects });

                var d = unset.Values<DashboardProperties>("Properties").Single();
                Assert.Equal(new object[] { "", 200, 1.2, 12, 2, 17, 15, 0, 0, false, true, 0.4, 3.5, null, null, true },
                    new object[] { d.Name, d.Width, d.Scale, d.FontSize, d.Padding, d.LineHeight, d.HorizontalOffset, d.Frame,
                    d.TextVerticalOffset, d.ShowAllViewPorts, d.ShowTargets, d.BackgroundOpacity, d.ExtraPaddingAfterNested, d.FontBar, d.FontDescription, d.ShowPinObjects });
            });
        }

        [Fact]
        public void DocumentSavesAndReadsBackAComponentsState()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var target = Host.Place(doc, "LINK Dashboard Target");
                target.Set("Target", 50.0);
                var item = Host.Place(doc, "LINK Dashboard Item");
                item.Set("Name", "Energy");
                item.Set("_Value", 72.0);
                item.Input("_Targets").AddSource(target.Output("Target"));
                var parent = Host.Place(doc, "LINK Dashboard Item");
                parent.Input("_Sub items").AddSource(item.Output("DashboardItem"));
                doc.NewSolution(false);
                Click(item, "Hide unconnected parameters"); // Name and _Value live on hidden
                item.Locked = true;

                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ghx");
                var archive = new GH_Archive();
                Assert.True(archive.AppendObject(doc, "Definition"));
                Assert.True(archive.WriteToFile(path, true, false));
                var read = new GH_Archive();
                Assert.True(read.ReadFromFile(path));
                File.Delete(path);
                var copy = new GH_Document();
                Assert.True(read.ExtractObject(copy, "Definition"));

                var back = (GH_Component)copy.Objects.Single(o => o.InstanceGuid == item.InstanceGuid);
                Assert.Equal(item.Params.Input.Select(p => p.Name), back.Params.Input.Select(p => p.Name));
                Assert.True(back.Locked);
                back.Locked = false;
                copy.NewSolution(false);
                var made = back.Values<DashboardItem>("DashboardItem").Single();
                Assert.Equal(("Energy", 72.0, 50.0), (made.Name, made.Value, made.Targets.Single().Value));
            });
        }

        [Fact]
        public void ItemComponentBuildsAnItemAndMirrorsItOnItsOutputs()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var target = Host.Place(doc, "LINK Dashboard Target");
                target.Set("Name", "Goal");
                target.Set("Target", 80.0);
                var child = Host.Item(doc, "Heating", 30, Color.Blue);
                var item = Host.Item(doc, "Energy", 72.456, Color.Red);
                item.Set("_MaxValue", 200.0);
                item.Set("_units", "kWh");
                item.Set("_decimals", 2);
                item.Input("_Targets").AddSource(target.Output("Target"));
                item.Input("_Sub items").AddSource(child.Output("DashboardItem"));
                var unnamed = Host.Place(doc, "LINK Dashboard Item");
                unnamed.Input("_Sub items").AddSource(item.Output("DashboardItem"));
                doc.NewSolution(false);

                var made = item.Values<DashboardItem>("DashboardItem").Single();
                Assert.Equal(("Energy", 72.456, 0.0, 200.0, "72.46", "kWh", Color.Red), (made.Name, made.Value, made.MinValue, made.MaxValue, made.ValueFormatted, made.Units, made.Color));
                Assert.Equal("Goal: 80.00 kWh", $"{made.Targets.Single().Name}: {made.Targets[0].ValueFormatted} {made.Targets[0].Units}");
                Assert.Same(made, made.Children.Single(c => c.Name == "Heating").Parent);
                Assert.Same(made, made.Targets[0].Parent);
                // the copy on the unnamed item's sub items output holds copies of the children as its own
                var copy = unnamed.Values<DashboardItem>("_Sub items").Single();
                Assert.Equal((copy, 1), (copy.Children.Single().Parent, copy.Children[0].NestedDepth));
                Assert.Equal("Energy: 72.46 kWh", item.Message);
                // the passthrough outputs mirror the item (the value as it is shown)
                Assert.Equal(new object[] { "Energy", 72.46, 200.0, Color.Red.ToArgb(), "kWh", 2, "Heating", "Goal" },
                    new object[] { item.Values<string>("Name")[0], item.Values<double>("_Value")[0], item.Values<double>("_MaxValue")[0], item.Values<Color>("_Color")[0].ToArgb(),
                    item.Values<string>("_units")[0], item.Values<int>("_decimals")[0], item.Values<DashboardItem>("_Sub items")[0].Name, item.Values<DashboardTarget>("_Targets")[0].Name });
                // no name: the item has none
                Assert.Null(unnamed.Values<DashboardItem>("DashboardItem").Single().Name);
                Assert.Equal(": 0.0 ", unnamed.Message);

                // hiding the unconnected parameters keeps the wired ones and the item; undo brings all back
                var all = item.Params.Input.Select(p => p.Name).OrderBy(n => n).ToList();
                Click(item, "Hide unconnected parameters");
                Assert.Equal(new[] { "_Sub items", "_Targets" }, item.Params.Input.Select(p => p.Name));
                Assert.Equal(new[] { "DashboardItem" }, item.Params.Output.Select(p => p.Name));
                doc.NewSolution(false);
                Assert.Equal("Energy: 72.46 kWh", item.Message);
                doc.UndoServer.Undo();
                Assert.Equal(all, item.Params.Input.Select(p => p.Name).OrderBy(n => n));
                Assert.Equal(all.Count, item.Params.Output.Count);
                doc.NewSolution(false);
                Assert.Equal("Energy: 72.46 kWh", item.Message);
                Click(item, "Hide unconnected parameters");
                Click(item, "Show all parameters");
                Assert.Equal(all, item.Params.Input.Select(p => p.Name).OrderBy(n => n));
                doc.NewSolution(false);
                Assert.Equal("Energy: 72.46 kWh", item.Message);
            });
        }

        [Fact]
        public void PiechartComponentMakesOneSegmentPerSubItemSizedByItsValue()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var pie = Host.Place(doc, "LINK Dashboard Piechart");
                pie.Input("_Inherit Item").AddSource(Host.Item(doc, "Use", 100, Color.Gray).Output("DashboardItem"));
                foreach (var sub in new[] { Host.Item(doc, "A", 10, Color.Red), Host.Item(doc, "B", 30, Color.Green), Host.Item(doc, "C", 60, Color.Blue) })
                    pie.Input("_Sub items").AddSource(sub.Output("DashboardItem"));
                doc.NewSolution(false);

                var made = pie.Values<DashboardItem>("DashboardItem").OfType<DashboardItemPie>().Single();
                Assert.Equal(("Use", "ABC"), (made.Name, string.Concat(made.NestedItems.Select(n => n.Name))));
                made.FullWidth = 200; // as drawing it sets it
                double Area(Mesh m) => Enumerable.Range(0, m.Faces.Count).Sum(i =>
                {
                    var f = m.Faces[i];
                    double Tri(int a, int b, int c) => Math.Abs((m.Vertices[b].X - m.Vertices[a].X) * (m.Vertices[c].Y - m.Vertices[a].Y) - (m.Vertices[b].Y - m.Vertices[a].Y) * (m.Vertices[c].X - m.Vertices[a].X)) / 2;
                    return Tri(f.A, f.B, f.C) + (f.IsQuad ? Tri(f.A, f.C, f.D) : 0);
                });
                var areas = made.DiagramMesh.Select(Area).ToList();
                Assert.Equal(new[] { 0.1, 0.3, 0.6 }, areas.Select(a => Math.Round(a / areas.Sum(), 2)));
            });
        }

        [Fact]
        public void SplittedItemComponentSplitsItsBarBySubItems()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var split = Host.Place(doc, "LINK Dashboard SplittedItem");
                split.Input("_Inherit Item").AddSource(Host.Item(doc, "Use", 100, Color.Gray).Output("DashboardItem"));
                foreach (var sub in new[] { Host.Item(doc, "A", 10, Color.Red), Host.Item(doc, "B", 30, Color.Green), Host.Item(doc, "C", 60, Color.Blue) })
                    split.Input("_Sub items").AddSource(sub.Output("DashboardItem"));
                var show = Host.Place(doc, "LINK Dashboard Show");
                show.Params.Input[0].AddSource(split.Output("DashboardItem"));
                var menu = new ContextMenuStrip();
                show.AppendMenuItems(menu);
                menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<ComboBox>()).First(c => c.Items.Contains("Viewport")).SelectedItem = "Viewport";
                doc.NewSolution(false);
                var screen = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();
                show.Set("_Enable", false);
                doc.NewSolution(false);

                var made = split.Values<DashboardItem>("DashboardItem").OfType<DashboardItemPartitioned>().Single();
                Assert.Equal(("Use", "ABC"), (made.Name, string.Concat(made.NestedItems.Select(n => n.Name))));
                // one bar, split by value; a point in a segment shows its colour and hits its sub item
                var widths = made.HitRectangles.Select(r => (double)r.Width).ToList();
                Assert.Equal(new[] { 0.1, 0.3, 0.6 }, widths.Select(w => Math.Round(w / widths.Sum(), 1)));
                var b = made.HitRectangles[1];
                Assert.Equal(Color.Green.ToArgb(), screen.GetPixel(b.X + b.Width / 2, b.Y + b.Height / 2).ToArgb());
                Assert.True(made.Contains(b.X + b.Width / 2, b.Y + b.Height / 2, out var hovered, out var selected));
                Assert.Equal(("B", made), (hovered.Name, selected));
                // each sub item takes its own segment as its rectangle
                Assert.Equal(made.HitRectangles, made.NestedItems.Select(n => n.Rectangle));
            });
        }

        [Fact]
        public void Text3dComponentMakesATextAnItemShowsInTheViewport()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var text = Host.Place(doc, "LINK Dashboard 3dText");
                text.Set("Text", "Hello");
                text.Set("Plane", new Plane(new Point3d(1, 2, 0), Vector3d.ZAxis));
                text.Set("FontSize", 3.0);
                text.Set("Color", Color.Magenta);
                var item = Host.Item(doc, "Energy", 5, Color.Orange);
                item.Input("_Associated Geo").AddSource(text.Output("Dashboard3dText"));
                doc.NewSolution(false);

                var made = item.Values<DashboardItem>("DashboardItem").Single();
                var shown = (Dashboard3dText)made.AssociatedGeometry.Single();
                Assert.Equal(("Hello", new Point3d(1, 2, 0), 3.0, Color.Magenta), (shown.Text, shown.Text3d.TextPlane.Origin, shown.Text3d.Height, shown.Color));
                Assert.True(made.UpdateBoundingBox());
                // scaling the text scales its height too
                var scaled = (Dashboard3dText)shown.Transform(Transform.Scale(Point3d.Origin, 2));
                Assert.Equal((new Point3d(2, 4, 0), 6.0), (scaled.Text3d.TextPlane.Origin, scaled.Text3d.Height));
                var screen = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();
                Assert.Contains(Enumerable.Range(0, screen.Width * screen.Height), i => screen.GetPixel(i % screen.Width, i / screen.Width).ToArgb() == Color.Magenta.ToArgb());

                // with no size given, the text takes Rhino's default height
                var plain = Host.Place(doc, "LINK Dashboard 3dText");
                plain.Set("Text", "Hi");
                plain.Set("Plane", Plane.WorldXY);
                doc.NewSolution(false);
                Assert.Equal(new Rhino.Display.Text3d("Hi").Height, plain.Values<Dashboard3dText>("Dashboard3dText").Single().Text3d.Height);
            });
        }

        [Fact]
        public void InheritedItemsAreOverriddenOnlyByInputsWithDataAndShowTheirDigits()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var target = Host.Place(doc, "LINK Dashboard Target");
                target.Set("Target", 45.0);
                var inherited = Host.Item(doc, "Base", 40, Color.Red);
                inherited.Set("_MaxValue", 50.0);
                inherited.Set("_units", "m2");
                inherited.Set("_decimals", 0);
                inherited.Set("_Description", "area");
                inherited.Input("_Targets").AddSource(target.Output("Target"));
                var mesh = new Mesh();
                mesh.Vertices.Add(0, 0, 0);
                mesh.VertexColors.Add(Color.Red);
                inherited.Set("_Associated Geo", mesh);
                Guid hidden = Guid.NewGuid(), hiddenOver = Guid.NewGuid();
                inherited.Set("_HideGeo", hidden);
                inherited.Set("_Prefered Bake Layer", "Base");
                var over = Host.Place(doc, "LINK Dashboard Item");
                over.Input("DashboardItem").AddSource(inherited.Output("DashboardItem"));
                over.Set("_Value", 60.0);
                over.Set("_Mesh Transparency", 0.5);
                over.Set("_HideGeo", hiddenOver);
                over.Set("_Prefered Bake Layer", "Over");
                var kept = Host.Place(doc, "LINK Dashboard Item");
                kept.Input("DashboardItem").AddSource(inherited.Output("DashboardItem"));
                kept.Set("_decimals", 2);
                var digits = Host.Item(doc, "Digits", 72.456, Color.Red);
                digits.Set("_decimals", 0, -1, 3);
                doc.NewSolution(false);

                var o = over.Values<DashboardItem>("DashboardItem").Single();
                Assert.Equal(("Base", "area", 60.0, 50.0, "m2", 0, 45.0), (o.Name, o.Description, o.Value, o.MaxValue, o.Units, o.Digits, o.Targets.Single().Value));
                Assert.Equal(40.0, kept.Values<DashboardItem>("DashboardItem").Single().Value);
                Assert.Equal("45", inherited.Values<DashboardItem>("DashboardItem").Single().Targets.Single().ValueFormatted); // the inherited item's target stays its own
                // the transparency is the overriding item's own: the inherited item's mesh stays opaque
                Assert.Equal(new byte[] { 255, 127 }, new[] { inherited, over }.Select(c => c.Values<DashboardItem>("DashboardItem").Single().AssociatedGeometry.OfType<Grasshopper.Kernel.Types.GH_Mesh>().Single().Value.VertexColors[0].A));
                // the hide list and the bake layer: the input's own, else the inherited one
                var k = kept.Values<DashboardItem>("DashboardItem").Single();
                Assert.Equal((hiddenOver, "Over", hidden, "Base"), (o.NoDrawGuids.Single(), o.PreferredBakeLayer, k.NoDrawGuids.Single(), k.PreferredBakeLayer));
                Assert.Equal(new[] { "72", "70", "72.456" }, digits.Values<DashboardItem>("DashboardItem").Select(i => i.ValueFormatted));
                Assert.Equal("3 items", digits.Message);
            });
        }

        [Fact]
        public void SplitAndPieWidenTheirRangeToTheirValue()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var high = Host.Item(doc, "High", 150, Color.Red);
                var low = Host.Item(doc, "Low", -5, Color.Blue);
                var split = Host.Place(doc, "LINK Dashboard SplittedItem");
                split.Input("_Inherit Item").AddSource(high.Output("DashboardItem"));
                split.Input("_Sub items").AddSource(low.Output("DashboardItem"));
                var pie = Host.Place(doc, "LINK Dashboard Piechart");
                pie.Input("_Inherit Item").AddSource(low.Output("DashboardItem"));
                pie.Input("_Sub items").AddSource(high.Output("DashboardItem"));
                doc.NewSolution(false);

                var s = split.Values<DashboardItem>("DashboardItem").Single();
                var p = pie.Values<DashboardItem>("DashboardItem").Single();
                Assert.Equal((0.0, 150.0, -5.0, 100.0), (s.MinValue, s.MaxValue, p.MinValue, p.MaxValue));
            });
        }
    }
}

/*
 * Tests the dashboard components at user level, each test running its body on the shared UI thread
 * through Host.Run and starting from Host.NewDocument. A test places items and components, wires
 * them, and solves the document. It then acts as a user would: menu clicks, Ctrl-hovering the
 * Rhino view, painting and double-clicking the dashboard canvas, or baking. It checks component
 * outputs, the shared DashboardItem objects, pixel spans in captured bitmaps, baked Rhino objects,
 * or an archive written to disk and read back.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using RENLAVIA.CorePublic.Dashboards;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace RENLAVIA.Tests
{
    /// <summary>Jobs 15-21: SetValue, the listeners, the mouse-over components and the Dashboard item parameter.</summary>
    public class ListenerTests
    {
        // a horizontal square; the view looks down on the origin from (-30, -80, 60)
        private static Mesh Square(double x, double y, double z, double half)
        {
            // Four corners in counter-clockwise order seen from +Z, then one quad face; for
            // example, Square(0, 0, 0, 10) spans -10 to 10 in x and y at z = 0, the bounding box
            // the bake test expects.
            var mesh = new Mesh();
            mesh.Vertices.Add(x - half, y - half, z);
            mesh.Vertices.Add(x + half, y - half, z);
            mesh.Vertices.Add(x + half, y + half, z);
            mesh.Vertices.Add(x - half, y + half, z);
            mesh.Faces.AddFace(0, 1, 2, 3);
            return mesh;
        }

        /// <summary>
        /// Geometry is set only when some is given, so an item made without geometry keeps its
        /// _Associated Geo input empty.
        /// </summary>
        private static GH_Component Item(GH_Document doc, string name, params object[] geometry)
        {
            var item = Host.Place(doc, "LINK Dashboard Item");
            item.Set("Name", name);
            if (geometry.Length > 0)
                item.Set("_Associated Geo", geometry);
            return item;
        }

        /// <summary>
        /// Single throws unless the output holds exactly one value, so this is only valid after a
        /// solution; the tests compare the returned references directly.
        /// </summary>
        private static DashboardItem Of(GH_Component item) => item.Values<DashboardItem>("DashboardItem").Single();

        /// <summary>
        /// Sources are added in argument order, and one input may receive several items; the
        /// ExpandListener test reads its Expanded output in that order.
        /// </summary>
        private static void Wire(GH_Component to, string input, params GH_Component[] items)
        {
            foreach (var item in items)
                to.Input(input).AddSource(item.Output("DashboardItem"));
        }

        // as a user does: the Show component's menu, Draw Mode "Viewport"
        private static void ViewportMode(GH_Component show)
        {
            // A fresh menu is built each time, and the combo box is found inside a hosted control
            // by its "Viewport" entry; setting SelectedItem acts as a user's choice, and First
            // throws if no such combo exists.
            var menu = new ContextMenuStrip();
            show.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<ComboBox>())
                .First(c => c.Items.Contains("Viewport")).SelectedItem = "Viewport";
        }


        // Ctrl held and the mouse moved over a world point of the Rhino view
        private static void CtrlHover(Point3d world)
        {
            // The world point becomes client pixels of the active viewport, truncated to int; the
            // mouse move comes between key down and key up, so the component sees Ctrl held while
            // hovering.
            var view = RhinoDoc.ActiveDoc.Views.ActiveView;
            var control = Control.FromHandle(view.Handle);
            var at = view.ActiveViewport.WorldToClient(world);
            control.Raise("OnKeyDown", new KeyEventArgs(Keys.ControlKey | Keys.Control));
            control.Raise("OnMouseEnter", EventArgs.Empty);
            control.Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, (int)at.X, (int)at.Y, 0));
            control.Raise("OnKeyUp", new KeyEventArgs(Keys.ControlKey));
        }

        // the x-extent of the pixels matching a colour within a region
        private static int Span(Bitmap bitmap, Rectangle region, Func<Color, bool> match)
        {
            // With min starting at int.MaxValue and max at -1, no match gives 0; otherwise the
            // width is inclusive, so matches at x = 10 and x = 29 give 20. Rows only widen the
            // search, and the region must lie inside the bitmap or GetPixel throws.
            int min = int.MaxValue, max = -1;
            for (int x = region.Left; x < region.Right; x++)
                for (int y = region.Top; y < region.Bottom; y++)
                    if (match(bitmap.GetPixel(x, y)))
                    {
                        min = Math.Min(min, x);
                        max = Math.Max(max, x);
                    }
            return max < 0 ? 0 : max - min + 1;
        }

        /// <summary>
        /// The colour tests use loose thresholds, so edge and lit pixels still count as matches.
        /// </summary>
        private static bool Magenta(Color c) => c.R > 240 && c.B > 240 && c.G < 30;

        private static bool Shaded(Color c) => c.R > 150 && c.B > 140 && c.G < 80;

        private static bool PinGreen(Color c) => c.G > 100 && c.R < 80 && c.B < 80;

        /// <summary>
        /// This is a fresh bitmap of the active Rhino view, taken before and after a change so the
        /// two can be compared.
        /// </summary>
        private static Bitmap Capture() => RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();

        [Fact]
        public void SetValueChangesTheShownItemInPlace()
        {
            // The item's own preview is hidden, so the scene region shows no mesh before Pin is
            // set, and anything shaded there afterwards comes from the dashboard.
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var item = Item(doc, "Energy", Square(0, 0, 0, 10));
                item.Set("_Value", 72.0);
                ((IGH_PreviewObject)item).Hidden = true;
                var show = Host.Place(doc, "LINK Dashboard Show");
                ViewportMode(show);
                Wire(show, "Items", item);
                var set = Host.Place(doc, "LINK Dashboard SetValue");
                Wire(set, "DashboardItem", item);
                set.Set("Value", 45.0);
                set.Set("Color", Color.Magenta);
                doc.NewSolution(false);
                // The bar strip sits at the top left of the view, and the scene region takes the
                // middle where the square appears.
                var bars = new Rectangle(0, 0, 400, 150);
                var scene = new Rectangle(200, 200, 400, 300);
                var before = Capture();
                // half is the magenta bar width for the value 45 that SetValue applies over the
                // item's own 72.
                int half = Span(before, bars, Magenta);
                Assert.True(half > 20);
                Assert.Equal(0, Span(before, scene, Shaded));
                Assert.Equal(0, Span(before, bars, PinGreen));

                // The item object is kept to show that the second solution changes it rather than
                // replacing it.
                var shown = Of(item);
                set.Set("Value", 90.0);
                set.Set("Pin", true);
                doc.NewSolution(false);
                var after = Capture();
                // Assert.Same proves SetValue updated the existing DashboardItem in place.
                Assert.Same(shown, Of(item));
                Assert.Equal(90, shown.Value);
                // 90 is twice 45, so the bar should be about twice as wide; for example, half = 40
                // allows 74 to 86 pixels.
                Assert.InRange(Span(after, bars, Magenta), 2 * half - 6, 2 * half + 6);
                // After Pin is set, the scene shows more than 200 shaded columns and green appears
                // in the bar strip; the earlier capture had neither.
                Assert.True(Span(after, scene, Shaded) > 200);
                Assert.True(Span(after, bars, PinGreen) > 0);
            });
        }

        [Fact]
        public void SelectingPoolGeometryMakesItsItemsTheHostsChildren()
        {
            Host.Run(() =>
            {
                // Selection is cleared first so objects still selected from earlier work do not
                // appear in the outputs.
                var objects = RhinoDoc.ActiveDoc.Objects;
                objects.UnselectAll();
                var ids = new[] { objects.Add(Square(0, 0, 0, 5)), objects.Add(Square(20, 0, 0, 5)) };
                var doc = Host.NewDocument();
                var host = Item(doc, "Selection");
                // geometry referenced from the Rhino objects, as "Set one Geometry" picks it
                var pool = ids.Select((id, i) => Item(doc, "Part " + i, new GH_Mesh((Mesh)objects.Find(id).Geometry) { ReferenceID = id })).ToArray();
                var listener = Host.Place(doc, "LINK Selection Changed Listener");
                Wire(listener, "Host DashboardItem", host);
                Wire(listener, "SubItem pool", pool);
                var unfiltered = Host.Place(doc, "LINK Selection Changed Listener"); // nothing connected: everything passes
                doc.NewSolution(false);
                // Nothing is selected yet, so the filtered listener gives no guids after the first
                // solve.
                Assert.Empty(listener.Values<string>("Selected Guids"));
                Assert.StartsWith("No Filter", unfiltered.Message);

                // No new solution is run here; the outputs and the host's children change in
                // response to Rhino's selection alone.
                objects.Find(ids[1]).Select(true);
                Assert.Equal(new[] { ids[1].ToString() }, listener.Values<string>("Selected Guids"));
                // The host's children become the pool item whose referenced geometry was selected.
                Assert.Equal(new[] { Of(pool[1]) }, Of(host).Children);
                var other = objects.Add(Square(40, 0, 0, 5));
                objects.Find(other).Select(true);
                // The unfiltered listener lists every selected object in selection order,
                // including this one that belongs to no pool item.
                Assert.Equal(new[] { ids[1].ToString(), other.ToString() }, unfiltered.Values<string>("Selected Guids"));

                // Clearing the selection empties both listeners and removes the host's children
                // again.
                objects.UnselectAll();
                Assert.Empty(listener.Values<string>("Selected Guids"));
                Assert.Empty(unfiltered.Values<string>("Selected Guids"));
                Assert.Empty(Of(host).Children);
            });
        }

        // the shown window of a Show component (its default draw mode)
        private static DashboardFloatingWindow Window(GH_Component show)
        {
            // Pumping lets the Show window finish being created and register under the component's
            // InstanceGuid before the lookup.
            Host.Pump();
            Assert.True(EtoDashboardRegistry.TryGet(show.InstanceGuid, out var window));
            return window;
        }

        // the item's right-click menu as the dashboard window builds it
        private static ToolStripMenuItem MenuEntry(DashboardFloatingWindow window, DashboardItem item, params string[] path)
        {
            // The menu model is built as the window builds it and rendered to a WinForms strip;
            // the path is then followed by entry text, and First throws on any missing step.
            var menu = (ContextMenuStrip)EtoMenuRenderer.Render(DashboardMenuBuilder.Build(item, null, window.OwnerDashboard, null, window.RefreshDashboard, true)).ControlObject;
            var entry = menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == path[0]);
            foreach (var text in path.Skip(1))
                entry = entry.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == text);
            return entry;
        }

        [Fact]
        public void EventListenerTitleTogglesItsOutputFromTheItemsMenu()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var item = Item(doc, "Lamp");
                var show = Host.Place(doc, "LINK Dashboard Show");
                Wire(show, "Items", item);
                var listener = Host.Place(doc, "LINK Dashboard EventListener");
                Wire(listener, "DashboardItem", item);
                listener.Set("Title", "Lights");
                doc.NewSolution(false);
                Assert.Equal(new[] { false }, listener.Values<bool>("Out"));
                Assert.Equal(new[] { "Lights_ON", "Lights_OFF" }, Of(item).RightClickMenuItems.Keys);

                var window = Window(show);
                // Clicking True and pumping sets the output to true; clicking False afterwards
                // sets it back.
                MenuEntry(window, Of(item), "Lights", "True").PerformClick();
                Host.Pump(); // the entry runs once its menu has closed
                Assert.Equal(new[] { true }, listener.Values<bool>("Out"));
                MenuEntry(window, Of(item), "Lights", "False").PerformClick();
                Host.Pump();
                Assert.Equal(new[] { false }, listener.Values<bool>("Out"));
            });
        }

        [Fact]
        public void ExpandListenerFollowsDoubleClickAndMenu()
        {
            Host.Run(() =>
            {
                // The child is built with _Show sub false, so it starts collapsed while the parent
                // starts expanded. The parent reaches the listener twice, once through a
                // parameter, yet the output holds only two values.
                var doc = Host.NewDocument();
                var grandchild = Item(doc, "Grandchild");
                var child = Item(doc, "Child");
                Wire(child, "_Sub items", grandchild);
                child.Set("_Show sub", false);
                var parent = Item(doc, "Parent");
                parent.Set("_Color", Color.Magenta);
                parent.Set("_Value", 50.0);
                Wire(parent, "_Sub items", child);
                var show = Host.Place(doc, "LINK Dashboard Show");
                Wire(show, "Items", parent);
                var listener = Host.Place(doc, "LINK Dashboard ExpandListener");
                Wire(listener, "DashboardItem", parent, child);
                var again = new GH_DashboardItemParam(); // the parent a second time, through a parameter
                doc.AddObject(again, false);
                again.AddSource(parent.Output("DashboardItem"));
                listener.Input("DashboardItem").AddSource(again);
                doc.NewSolution(false);
                Assert.Equal(new[] { true, false }, listener.Values<bool>("Expanded"));

                var window = Window(show);
                // Expand children also expands the child, so both values become true.
                MenuEntry(window, Of(parent), "Expand/Collapse...", "Expand children").PerformClick();
                Host.Pump(); // the entry runs once its menu has closed
                Assert.Equal(new[] { true, true }, listener.Values<bool>("Expanded"));

                // Painting directly into a bitmap skips the screen. Pixel index i maps to (i %
                // width, i / width), so the scan finds the top-left-most magenta pixel, which
                // belongs to the parent's bar, the only magenta item.
                var canvas = ((Form)window.ControlObject).Controls[0];
                var bitmap = new Bitmap(canvas.Width, canvas.Height);
                using (var g = Graphics.FromImage(bitmap))
                    canvas.Raise("OnPaint", new PaintEventArgs(g, new Rectangle(Point.Empty, canvas.Size)));
                var bar = Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => new Point(i % bitmap.Width, i / bitmap.Width)).First(p => Magenta(bitmap.GetPixel(p.X, p.Y)));
                // Double-clicking 5 px inside that bar collapses the parent alone, giving false,
                // true.
                canvas.Raise("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, bar.X + 5, bar.Y + 5, 0));
                Assert.Equal(new[] { false, true }, listener.Values<bool>("Expanded"));
            });
        }

        [Fact]
        public void MouseOverMeshGivesTheIndexOfTheFrontMesh()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                // The front square is set where the line of sight through the origin's pixel
                // reaches z = 10. The line parameter (10 - From.Z) / (To.Z - From.Z) interpolates
                // along the line to that height.
                var component = Host.Place(doc, "LINK Get MouseOverMesh");
                // the meshes come from a Mesh parameter, previewed in the view as a user sees them;
                // the front square lies on the line of sight to the origin, above the back square
                var meshes = (Param_Mesh)Instances.ComponentServer.ObjectProxies.First(p => p.Desc.Name == "Mesh").CreateInstance();
                doc.AddObject(meshes, false);
                var vp = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
                var pixel = vp.WorldToClient(Point3d.Origin);
                var sight = vp.ClientToWorld(new System.Drawing.Point((int)pixel.X, (int)pixel.Y));
                var front = sight.PointAt((10 - sight.From.Z) / (sight.To.Z - sight.From.Z));
                meshes.SetPersistentData(Square(0, 0, 0, 20), Square(front.X, front.Y, 10, 5));
                component.Input("Mesh").AddSource(meshes);
                doc.NewSolution(false);

                CtrlHover(Point3d.Origin);
                // At the origin the pointer covers both squares, and index 1, the square nearer
                // the camera, is returned.
                Assert.Equal(new[] { 1 }, component.Values<int>("Index"));
                CtrlHover(new Point3d(15, 15, 0));
                // (15, 15, 0) lies on the large square, and index 0 is expected there.
                Assert.Equal(new[] { 0 }, component.Values<int>("Index"));
                // a second branch, its square behind the front one, gives its own front mesh
                meshes.PersistentData.Append(new GH_Mesh(Square(0, 0, -5, 20)), new Grasshopper.Kernel.Data.GH_Path(1));
                // Expiring with recompute resolves the document so the new branch reaches the
                // component.
                meshes.ExpireSolution(true);
                CtrlHover(Point3d.Origin);
                Assert.Equal(new[] { 1, 0 }, component.Values<int>("Index"));
            });
        }

        [Fact]
        public void HoveringAChildsMeshLeavesOnlyThatChild()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                // The children sit at x = -10 and x = 10, each 5 wide in half-size, so each hover
                // point hits one child only; before any hover the parent holds both.
                var children = new[] { Item(doc, "West", Square(-10, 0, 0, 5)), Item(doc, "East", Square(10, 0, 0, 5)) };
                var parent = Item(doc, "Parent");
                Wire(parent, "_Sub items", children);
                var component = Host.Place(doc, "LINK Activate Mouse Over Dashboard");
                Wire(component, "DashboardItem", parent);
                Wire(component, "ChildItems", children);
                doc.NewSolution(false);
                Assert.Equal(children.Select(Of), Of(parent).Children);

                CtrlHover(new Point3d(10, 0, 0));
                Assert.Equal(new[] { Of(children[1]) }, Of(parent).Children);
                CtrlHover(new Point3d(-10, 0, 0));
                Assert.Equal(new[] { Of(children[0]) }, Of(parent).Children);
            });
        }

        // a Dashboard Item parameter of its own on the canvas, fed by the item
        private static IGH_Param ItemParam(GH_Document doc, GH_Component item)
        {
            // The parameter is found by its proxy name and sourced from the item's output, so it
            // carries the same DashboardItem.
            var param = (IGH_Param)Instances.ComponentServer.ObjectProxies.First(p => p.Desc.Name == "Param Dashboard Item").CreateInstance();
            doc.AddObject(param, false);
            param.AddSource(item.Output("DashboardItem"));
            return param;
        }

        private static void Choose(IGH_DocumentObject obj, string entry)
        {
            // A fresh menu is built for the object and the entry is clicked by its exact text;
            // First throws if the text is absent.
            var menu = new ContextMenuStrip();
            obj.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == entry).PerformClick();
        }

        [Fact]
        public void ItemParameterPreviewsAndBakesItsItemsGeometry()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var item = Item(doc, "Room", Square(0, 0, 0, 10));
                item.Set("_Color", Color.Orange);
                ((IGH_PreviewObject)item).Hidden = true;
                var param = ItemParam(doc, item);
                doc.NewSolution(false);
                Assert.True(Span(Capture(), new Rectangle(200, 200, 400, 300), c => c.R > 180 && c.G > 70 && c.G < 170 && c.B < 60) > 200);

                // Baked objects are those present after baking and not before: a mesh with the
                // square's bounds, and a text dot carrying the item's name.
                var before = RhinoDoc.ActiveDoc.Objects.ToList();
                Choose(param, "Bake...");
                var baked = RhinoDoc.ActiveDoc.Objects.Except(before).ToList();
                Assert.Equal(2, baked.Count);
                Assert.Equal(new BoundingBox(new Point3d(-10, -10, 0), new Point3d(10, 10, 0)), baked.Single(o => o.Geometry is Mesh).Geometry.GetBoundingBox(false));
                Assert.Equal("Room", ((TextDot)baked.Single(o => o.Geometry is TextDot).Geometry).Text);
            });
        }

        [Fact]
        public void InternalisedItemsAreSavedAndReadBackWhole()
        {
            Host.Run(() =>
            {
                // The parent holds a value, a colour, a child and a target, so the round trip
                // covers nested items and their back-references.
                var doc = Host.NewDocument();
                var child = Item(doc, "Child");
                child.Set("_Color", Color.Teal);
                child.Set("_TextColor", Color.White);
                var target = Host.Place(doc, "LINK Dashboard Target");
                target.Set("Name", "Goal");
                target.Set("Target", 80.0);
                var parent = Item(doc, "Parent");
                parent.Set("_Value", 60.0);
                parent.Set("_Color", Color.Magenta);
                Wire(parent, "_Sub items", child);
                parent.Input("_Targets").AddSource(target.Params.Output[0]);
                var param = ItemParam(doc, parent);
                doc.NewSolution(false);
                // Internalising stores the item in the parameter's persistent data, which is what
                // the archive saves.
                Choose(param, "Internalise data");

                // A Guid file name keeps the temporary path unique, and the file is deleted once
                // it has been read.
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ghx");
                var archive = new GH_Archive();
                archive.AppendObject(doc, "Definition");
                archive.WriteToFile(path, true, false);
                var read = new GH_Archive();
                read.ReadFromFile(path);
                File.Delete(path);
                var copy = new GH_Document();
                read.ExtractObject(copy, "Definition");

                // The copied document must hold exactly one item parameter holding exactly one
                // item, or Single throws.
                var item = (DashboardItem)copy.Objects.OfType<GH_DashboardItemParam>().Single().PersistentData.AllData(true).Single();
                Assert.Equal(("Parent", 60.0, Color.Magenta.ToArgb()), (item.Name, item.Value, item.Color.ToArgb()));
                // The restored target and child both point back to the restored parent item as
                // their Parent.
                Assert.Equal(("Goal", 80.0, item), (item.Targets.Single().Name, item.Targets.Single().Value, item.Targets.Single().Parent));
                var back = item.Children.Single();
                Assert.Equal(("Child", Color.Teal.ToArgb(), Color.White.ToArgb(), item), (back.Name, back.Color.ToArgb(), back.TextColor.ToArgb(), back.Parent));
            });
        }
    }
}

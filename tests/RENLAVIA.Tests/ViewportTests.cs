using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.Dashboards.Components;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace RENLAVIA.Tests
{
    /// <summary>
    /// The Dashboard Show drawn in the Rhino view (job 12) and the dashboard's context menu (job 11).
    /// </summary>
    public class ViewportTests
    {
        // With the default properties the bars start one line below the anchor (20, 30): 240 x 20 px, 2 px apart.
        private const int BarX = 100, FirstBarY = 55, SecondBarY = 77;

        [Fact]
        public void ViewportDrawsTheDashboardAndPreviewsAndPinsTheHoveredGeometry()
        {
            Host.Run(() =>
            {
                // Pin value 0: the box is previewed only while its item is hovered.
                var show = EnergyWithABox(Host.NewDocument(), 0, out var centre);
                var view = RhinoDoc.ActiveDoc.Views.ActiveView;
                // Four pixels off the box's projected centre, this point still lies inside the
                // box.
                int inBoxX = (int)centre.X + 4, inBoxY = (int)centre.Y + 4;
                try
                {
                    var before = view.CaptureToBitmap();
                    // y 53 lies within the first bar. x 240 lies past its red 72 % share.
                    Assert.Equal(Color.Red.ToArgb(), before.GetPixel(BarX, 53).ToArgb());   // 72 % of the bar ...
                    Assert.NotEqual(Color.Red.ToArgb(), before.GetPixel(240, 53).ToArgb()); // ... and its background

                    // The view has to see the mouse enter before it handles moves over the
                    // dashboard.
                    Mouse("OnMouseEnter", 0, 0);
                    Mouse("OnMouseMove", BarX, FirstBarY);
                    var hovered = view.CaptureToBitmap();
                    Assert.True(hovered.GetPixel(280, 60).GetBrightness() > 0.9f);          // the tooltip
                    // Halfway between a point near the bar and the box centre lies the line
                    // joining them. Darkest searches a 3x3 block, so a one-pixel line is still
                    // found.
                    Assert.True(Darkest(hovered, (260 + (int)centre.X) / 2, (63 + (int)centre.Y) / 2) < 0.2f); // the line
                    Assert.NotEqual(before.GetPixel(inBoxX, inBoxY), hovered.GetPixel(inBoxX, inBoxY)); // the preview

                    Mouse("OnMouseMove", 266, 62); // the pin square right of the bar
                    Mouse("OnMouseDown", 266, 62, MouseButtons.Left);
                    // After pinning and moving away, the tooltip must be gone while the preview
                    // stays.
                    Mouse("OnMouseMove", 600, 500);
                    var pinned = view.CaptureToBitmap();
                    Assert.Equal(before.GetPixel(280, 60), pinned.GetPixel(280, 60));
                    Assert.Equal(hovered.GetPixel(inBoxX, inBoxY), pinned.GetPixel(inBoxX, inBoxY));
                }
                finally
                {
                    // Running in finally means a failed assertion still locks the Show, so its
                    // drawing and mouse handling don't reach later tests.
                    Close(show);
                }
            });
        }

        [Fact]
        public void HitTestsFollowTheDrawnBarsAndClicksInsideStayOutOfTheView()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var room = Host.Item(doc, "Room", 30, Color.Blue);
                var building = Host.Item(doc, "Building", 50, Color.Orange);
                var goal = Host.Place(doc, "LINK Dashboard Target");
                goal.Set("Name", "Goal");
                goal.Set("Target", 60.0);
                building.Input("_Sub items").AddSource(room.Output("DashboardItem"));
                building.Input("_Targets").AddSource(goal.Output("Target"));
                var show = (GH_Dashboard_Show)ViewportShow(doc, building);
                var view = RhinoDoc.ActiveDoc.Views.ActiveView;
                var control = Control.FromHandle(view.Handle);
                // Counts the clicks the dashboard passes on to the view's own handlers.
                int passedOn = 0;
                MouseEventHandler count = (s, e) => passedOn++;
                control.MouseDown += count;
                try
                {
                    view.CaptureToBitmap();
                    Mouse("OnMouseEnter", 0, 0);
                    // Hovering over the target's mark highlights both the item and its target.
                    Mouse("OnMouseMove", 166, 53); // the target's mark at 60 % of the bar
                    Assert.Equal(("Building", "Goal"), (show.dashboard.HighlightedItem?.Name, show.dashboard.HighlightedTarget?.Name));
                    Mouse("OnMouseMove", BarX, SecondBarY);
                    Assert.Equal("Room", show.dashboard.HighlightedItem?.Name);
                    Mouse("OnMouseDown", BarX, SecondBarY, MouseButtons.Left);
                    Mouse("OnMouseDown", 600, 500, MouseButtons.Left);
                    Assert.Equal(1, passedOn); // only the click outside the dashboard reached the view

                    Mouse("OnMouseMove", BarX, FirstBarY);
                    // A double-click on the parent bar collapses its nested items.
                    Mouse("OnMouseDoubleClick", BarX, FirstBarY, MouseButtons.Left);
                    Assert.False(show.dashboard.Items[0].ShowChildren);
                    Mouse("OnMouseMove", BarX, SecondBarY); // where the collapsed nested bar was
                    Assert.Null(show.dashboard.HighlightedItem);
                }
                finally
                {
                    control.MouseDown -= count;
                    Close(show);
                }
            });
        }

        [Fact]
        public void MenuChoicesOfChannelsAndLogoStayWithTheComponentAndPickTheDrawPass()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var show = EnergyWithABox(doc, 1, out var centre);
                var view = RhinoDoc.ActiveDoc.Views.ActiveView;
                // the foreground pass covers the view; what the overlay pass draws stays on top
                EventHandler<DrawEventArgs> cover = (s, e) => e.Display.Draw2dRectangle(new Rectangle(0, 0, 800, 600), Color.Black, 0, Color.Green);
                DisplayPipeline.DrawForeground += cover;
                // A point counts as covered only when its pixel is exactly the cover's green.
                Func<int, int, bool> covered = (x, y) => view.CaptureToBitmap().GetPixel(x, y).ToArgb() == Color.Green.ToArgb();
                try
                {
                    Assert.True(covered(BarX, 53));                          // Auto: bars in the foreground pass ...
                    Assert.False(covered((int)centre.X, (int)centre.Y));     // ... the pinned preview in the overlay pass

                    // Each choice opens a fresh menu with its own right-click on the first bar.
                    ChooseInMenus(new[] { "DrawChannels...", "Dashboard channel", "Foreground (Hide in ViewCaptureToClipboard)" },
                        new[] { "DrawChannels...", "3D previews channel", "PostDraw" }, new[] { "Logo...", "Black" });
                    Mouse("OnMouseMove", 600, 500);
                    // Re-solving everything applies the chosen draw channels before the next
                    // capture.
                    doc.NewSolution(true);

                    Assert.Equal((Dashboard.DrawChannel.Foreground, Dashboard.DrawChannel.Foreground, Dashboard.LogoDisplay.Black),
                        (show.DrawChannel, show.DrawChannel3d, show.dashboard.Logo));
                    // The chosen channels swap which part ends up under the cover: the bars now
                    // above it, the preview below.
                    Assert.False(covered(BarX, 53));
                    Assert.True(covered((int)centre.X, (int)centre.Y));
                }
                finally
                {
                    DisplayPipeline.DrawForeground -= cover;
                    Close(show);
                }

                // Auto: a vertex-coloured mesh in a later item also keeps both off the overlay pass
                doc = Host.NewDocument();
                var plain = Host.Item(doc, "Plain", 10, Color.Blue);
                plain.Set("_Associated Geo", new GH_Mesh(Box(0, 0, 0, 1, 1, 1)));
                var coloured = Box(2, 0, 0, 3, 1, 1);
                // Box adds 8 vertices, so this gives one colour to each.
                for (int i = 0; i < 8; i++)
                    coloured.VertexColors.Add(Color.Yellow);
                var colouredItem = Host.Item(doc, "Coloured", 20, Color.Yellow);
                colouredItem.Set("_Associated Geo", new GH_Mesh(coloured));
                var auto = (GH_Dashboard_Show)ViewportShow(doc, plain, colouredItem);
                // Left on Auto, both channels resolve to false rather than staying unset.
                Assert.Equal(new bool?[] { false, false }, new[] { auto.dashboard.UseOverlayChannel, auto.dashboard.UseOverlayChannel3d });
                Close(auto);
            });
        }

        [Fact]
        public void RightClickInTheViewSelectsAndBakesTheItemsGeometry()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var rhino = RhinoDoc.ActiveDoc;
                var box = Box(10, 0, 0, 13, 4, 2);
                // Added to the Rhino document, so "Select Rhino objects" can select it by this id.
                var referenced = rhino.Objects.Add(box);
                var room = Host.Item(doc, "Room", 30, Color.Blue);
                room.Set("_Associated Geo", new GH_Mesh(box) { ReferenceID = referenced });
                room.Set("_Prefered Bake Layer", "Dashboard_Outputs::Rooms");
                room.Set("_Description", "About the room");
                var show = ViewportShow(doc, room);
                int before = rhino.Objects.Count();
                try
                {
                    rhino.Views.ActiveView.CaptureToBitmap();
                    ChooseInMenus(new[] { "Bake Associated Geometry" }, new[] { "Select Rhino objects" });

                    // Objects baked by the menu follow those counted before it.
                    var baked = rhino.Objects.Skip(before).ToList();
                    Assert.All(baked, o => Assert.Equal(rhino.Layers.FindByFullPath("Dashboard_Outputs::Rooms", -1), o.Attributes.LayerIndex));
                    Assert.Equal(box.GetBoundingBox(true).Max, Assert.IsType<Mesh>(baked[0].Geometry).GetBoundingBox(true).Max);
                    var dot = Assert.IsType<TextDot>(baked[1].Geometry);
                    // The dot sits at the box's centre: (10 + 13) / 2 = 11.5, (0 + 4) / 2 = 2, (0
                    // + 2) / 2 = 1.
                    Assert.Equal(("Room", new Point3d(11.5, 2, 1)), (dot.Text, dot.Point));
                    Assert.Equal(new[] { referenced }, rhino.Objects.Where(o => o.IsSelected(false) > 0).Select(o => o.Id));

                    // Bake Description 2d: the user's one click in the view, once the menu has closed, places the text
                    var spot = rhino.Views.ActiveView.ActiveViewport.WorldToClient(new Point3d(5, 5, 0));
                    // The click that picks the point has to come after the menu entry has started
                    // waiting for it. The timer fires while Click pumps messages.
                    var pick = new Timer { Interval = 100 };
                    pick.Tick += (s, e) =>
                    {
                        pick.Dispose();
                        Mouse("OnMouseDown", (int)Math.Round(spot.X), (int)Math.Round(spot.Y), MouseButtons.Left);
                    };
                    Mouse("OnMouseMove", BarX, FirstBarY);
                    Mouse("OnMouseDown", BarX, FirstBarY, MouseButtons.Right);
                    pick.Start();
                    Click(Host.OpenMenus().Last(), "Bake Description 2d");
                    var text = rhino.Objects.Last();
                    var at = ((TextEntity)text.Geometry).Plane.Origin;
                    // Rounding the text origin allows for the pixel rounding of the picked point.
                    // It must land at world (5, 5).
                    Assert.Equal(("About the room", baked[0].Attributes.LayerIndex, 5.0, 5.0),
                        (((TextEntity)text.Geometry).PlainText, text.Attributes.LayerIndex, Math.Round(at.X), Math.Round(at.Y)));

                    // Hide entire dashboard, once the Show has solved again: the bars leave the view with the entry's own redraw
                    show.ExpireSolution(true);
                    // x 30 lies within the blue share of the only bar.
                    Assert.Equal(Color.Blue.ToArgb(), Shown().GetPixel(30, 53).ToArgb());
                    ChooseInMenus(new[] { "Hide entire dashboard" });
                    Assert.NotEqual(Color.Blue.ToArgb(), Shown().GetPixel(30, 53).ToArgb());
                }
                finally
                {
                    Close(show);
                }
            });
        }

        [Fact]
        public void WindowMenuBakesA3dDashboardWithTheDashboardsLayout()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var rhino = RhinoDoc.ActiveDoc;
                var show = Host.Place(doc, "LINK Dashboard Show");
                show.Input("Items").AddSource(Host.Item(doc, "Energy", 72, Color.Red).Output("DashboardItem"));
                doc.NewSolution(false);
                Host.Pump();
                int before = rhino.Objects.Count();
                try
                {
                    EtoDashboardRegistry.TryGet(show.InstanceGuid, out var window);
                    // The window's first control is the canvas. Its mouse coordinates are its own,
                    // not the view's.
                    var canvas = ((Form)window.ControlObject).Controls[0];
                    canvas.Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 60, 56, 0)); // the first bar
                    canvas.Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 60, 56, 0));
                    Click(Host.OpenMenus().Last(), "Bake a 3d dashboard");

                    var baked = rhino.Objects.Skip(before).ToList();
                    Assert.All(baked, o => Assert.Equal(rhino.Layers.FindByFullPath("EP_Model_Outputs::Legends", -1), o.Attributes.LayerIndex));
                    Assert.Contains(baked, o => (o.Geometry as TextEntity)?.PlainText == "Energy");
                    // the bar and its background: the dashboard's 20 px lines, baked at 30 %
                    var bars = baked.Where(o => o.Geometry is PlaneSurface).Select(o => o.Geometry.GetBoundingBox(true)).ToList();
                    Assert.Equal(2, bars.Count);
                    // A 20 px line baked at 30 %: 20 × 0.3 = 6 units tall, compared to six decimal
                    // places.
                    Assert.All(bars, b => Assert.Equal(6, b.Max.Y - b.Min.Y, 6));
                }
                finally
                {
                    foreach (var menu in Host.OpenMenus())
                        menu.Close();
                    // Removed in finally so the window's registry entry never outlives the test.
                    EtoDashboardRegistry.Remove(show.InstanceGuid);
                }
            });
        }

        // A Show fed by the items, switched to the viewport through its own menu as a user does, and solved.
        private static GH_Component ViewportShow(GH_Document doc, params GH_Component[] items)
        {
            var show = Host.Place(doc, "LINK Dashboard Show");
            foreach (var item in items)
                show.Input("Items").AddSource(item.Output("DashboardItem"));
            var menu = new ContextMenuStrip();
            show.AppendMenuItems(menu);
            // The output choice is a combo box hosted inside the menu. Picking "Viewport" there is
            // the user's way to switch.
            menu.Items.OfType<ToolStripControlHost>().SelectMany(h => h.Control.Controls.OfType<ComboBox>())
                .First(c => c.Items.Contains("Viewport")).SelectedItem = "Viewport";
            doc.NewSolution(false);
            return show;
        }

        // "Energy" at 72 %, red, with a box at the world origin (pinned or not), in sight of the view's own camera.
        private static GH_Dashboard_Show EnergyWithABox(GH_Document doc, int pin, out Point2d boxCentre)
        {
            var box = Box(0, 0, 0, 3, 3, 2);
            var energy = Host.Item(doc, "Energy", 72, Color.Red);
            energy.Set("_Associated Geo", new GH_Mesh(box));
            energy.Set("_pinPreview", pin);
            var show = (GH_Dashboard_Show)ViewportShow(doc, energy);
            // The centre in view pixels, taken after the solve so it matches what the view draws.
            boxCentre = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.WorldToClient(box.GetBoundingBox(true).Center);
            return show;
        }

        // For each entry: the user right-clicks the first bar in the view and clicks the entry in the menu that opens.
        private static void ChooseInMenus(params string[][] entries)
        {
            Mouse("OnMouseEnter", 0, 0);
            foreach (var entry in entries)
            {
                // The right-click acts on the bar under the mouse, so the move has to come first.
                Mouse("OnMouseMove", BarX, FirstBarY);
                Mouse("OnMouseDown", BarX, FirstBarY, MouseButtons.Right);
                Click(Host.OpenMenus().Last(), entry);
            }
        }

        // The user closes the menus and locks the Show: its dashboard leaves the view and its mouse handling stops.
        private static void Close(GH_Component show)
        {
            foreach (var menu in Host.OpenMenus())
                menu.Close();
            show.Locked = true;
            RhinoDoc.ActiveDoc.Views.ActiveView.Redraw();
        }

        // A mouse event of the Rhino view, as its window hands it on.
        private static void Mouse(string handler, int x, int y, MouseButtons button = MouseButtons.None)
        {
            var control = Control.FromHandle(RhinoDoc.ActiveDoc.Views.ActiveView.Handle);
            // Mouse enter carries plain EventArgs. Every other handler gets a single click at (x,
            // y).
            control.Raise(handler, handler == "OnMouseEnter" ? EventArgs.Empty : new MouseEventArgs(button, 1, x, y, 0));
        }


        // Clicks a menu entry, through its submenus by their labels (a checked entry starts with a mark).
        private static void Click(ToolStripDropDown menu, params string[] labels)
        {
            var items = menu.Items;
            ToolStripMenuItem entry = null;
            foreach (var label in labels)
            {
                // Throws if no entry at that level ends with the label. Only the last entry found
                // is clicked; earlier labels only lead through submenus.
                entry = items.OfType<ToolStripMenuItem>().First(i => i.Text.EndsWith(label));
                items = entry.DropDownItems;
            }
            entry.PerformClick();
            Host.Pump(); // the entry runs once its menu has closed
        }

        // What the view's window shows: its last frame, no new one drawn.
        private static Bitmap Shown() => Host.Shot(Control.FromHandle(RhinoDoc.ActiveDoc.Views.ActiveView.Handle));

        /// <summary>
        /// The lowest brightness in the 3x3 block centred on (x, y).
        /// </summary>
        private static float Darkest(Bitmap bitmap, int x, int y) =>
            Enumerable.Range(-1, 3).SelectMany(dx => Enumerable.Range(-1, 3).Select(dy => bitmap.GetPixel(x + dx, y + dy).GetBrightness())).Min();

        /// <summary>
        /// Eight vertices, the lower four (0–3) at z0 and the upper four (4–7) at z1. The bottom
        /// face runs 0, 3, 2, 1, opposite to the top, so the six quads face outward consistently.
        /// </summary>
        private static Mesh Box(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var mesh = new Mesh();
            foreach (var z in new[] { z0, z1 })
            {
                mesh.Vertices.Add(x0, y0, z);
                mesh.Vertices.Add(x1, y0, z);
                mesh.Vertices.Add(x1, y1, z);
                mesh.Vertices.Add(x0, y1, z);
            }
            mesh.Faces.AddFace(0, 3, 2, 1);
            mesh.Faces.AddFace(4, 5, 6, 7);
            mesh.Faces.AddFace(0, 1, 5, 4);
            mesh.Faces.AddFace(1, 2, 6, 5);
            mesh.Faces.AddFace(2, 3, 7, 6);
            mesh.Faces.AddFace(3, 0, 4, 7);
            return mesh;
        }
    }
}

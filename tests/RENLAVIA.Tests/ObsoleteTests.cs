/*
 * Builds one Grasshopper document out of hidden, obsolete dashboard components, wires them to each
 * other and to current ones, and checks their outputs after a single solution. Components are
 * placed by type name through Place, given inputs, then solved together, so every assertion reads
 * the results of that one run. The last part reruns the solution with the obsolete Show enabled,
 * disabled and locked, and counts pixels in the captured viewport that match the green given to
 * each item's colour.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using RENLAVIA.CorePublic.Dashboards;
using Rhino;
using Xunit;

namespace RENLAVIA.Tests
{
    public class ObsoleteTests
    {
        // Obsolete components share their names, so they are told apart by their types.
        private static GH_Component Place(GH_Document doc, string type)
        {
            // Single throws when no proxy or more than one has this type name, so a misspelt or
            // duplicated type fails the test here.
            var proxy = Instances.ComponentServer.ObjectProxies.Single(p => p.Type.Name == type);
            // Every type placed this way must be hidden from the toolbar, including names without
            // OBSOLETE such as GH_Dashboard_ConstructItem2.
            Assert.Equal(GH_Exposure.hidden, proxy.Exposure);
            var component = (GH_Component)proxy.CreateInstance();
            doc.AddObject(component, false);
            return component;
        }

        /// <summary>
        /// Walks every pixel with one index: x is i modulo the width and y is i divided by it, so
        /// at width 800 index 801 is pixel (1, 1). A pixel counts only on an exact ARGB match with
        /// (0, 200, 0).
        /// </summary>
        private static int GreenPixels()
        {
            using (var bitmap = RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap())
                return Enumerable.Range(0, bitmap.Width * bitmap.Height).Count(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb() == Color.FromArgb(0, 200, 0).ToArgb());
        }

        [Fact]
        public void ObsoleteComponentsSolveForOldDefinitions()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                // The index of each type feeds its name and value, so the item from the fourth
                // type is "Old3" with value 13.
                var types = new[] { "GH_Dashboard_ConstructItemOBSOLETE", "GH_Dashboard_ConstructItem_OBSOLETE", "GH_Dashboard_ConstructItem2",
                    "GH_Dashboard_ConstructItem_ALSO_ALSO_OBSOLETE", "GH_Dashboard_ConstructItem_ALSO_ALSO_ALSO_OBSOLETE" };
                var items = types.Select((type, i) =>
                {
                    var c = Place(doc, type);
                    c.Set("Name", "Old" + i);
                    c.Set("Value", 10.0 + i);
                    // A maximum of 20 stays above every value from 10 to 14, and this green is
                    // what GreenPixels counts.
                    c.Set("_MaxValue", 20.0);
                    c.Set("_Color", Color.FromArgb(0, 200, 0));
                    return c;
                }).ToArray();
                ((Param_Geometry)items[1].Input("_Associated Geo")).SetPersistentData(new List<IGH_GeometricGoo> { null }); // an empty entry
                // each old item inherits from a current one: what it is given stays, the rest is inherited
                var target = Host.Place(doc, "LINK Dashboard Target");
                // Each heir is expected to report this 15 as the value of its only target.
                target.Set("Target", 15.0);
                var basis = Host.Item(doc, "Base", 5, Color.Red);
                basis.Set("_Description", "area");
                basis.Set("_units", "m2");
                basis.Set("_decimals", 0);
                // The heirs set only units, decimals and sub-item display themselves. They are
                // expected to keep those and take name, description and value from the base item.
                var heirs = types.Select(type =>
                {
                    var c = Place(doc, type);
                    c.Input("_Inherit Item").AddSource(basis.Output("DashboardItem"));
                    c.Input("_Targets").AddSource(target.Output("Target"));
                    c.Set("_units", "kWh");
                    c.Set("_decimals", 2);
                    c.Set("_Show sub", false);
                    // Only some types have a pin input. Later, an heir's preview must be always on
                    // exactly when its type has one.
                    if (c.Params.Input.Any(p => p.Name == "_pinPreview"))
                        c.Set("_pinPreview", true);
                    return c;
                }).ToArray();
                // Only the first heir gets a bake layer, and only it is checked for one.
                heirs[0].Set("_Prefered Bake Layer", "Old");
                // Three properties types are given the same name and width, and all three must
                // return ("Props", 321).
                var props = new[] { "GH_Dashboard_ConstructProperties_OBSOLETE", "GH_Dashboard_ConstructProperties_ALSO_OBSOLETE",
                    "GH_Dashboard_ConstructProperties_2_OBSOLETE" }.Select(type =>
                {
                    var c = Place(doc, type);
                    c.Set("_Name", "Props");
                    c.Set("_Width", 321);
                    return c;
                }).ToArray();
                var dummy = Place(doc, "GH_Dashboard_ConstructProperties_Dummy");
                var deconstruct = Place(doc, "GH_DashboardDeconstructItemOBSOLETE");
                deconstruct.Input("DashboardItem").AddSource(items[0].Output("DashboardItem"));
                // The value set downstream is expected on item 1's own output: it reads 17 instead
                // of 11.
                var setValue = Place(doc, "GH_Dashboard_SetItemValueOBSOLETE");
                setValue.Input("DashboardItem").AddSource(items[1].Output("DashboardItem"));
                setValue.Set("Value", 17.0);
                var show = Place(doc, "GH_Dashboard_Show_OBSOLETE");
                foreach (var item in items)
                    show.Input("Items").AddSource(item.Output("DashboardItem"));
                show.Input("_Properties").AddSource(props[2].Output("Properties"));
                // One solution computes every component before any assertion reads them.
                doc.NewSolution(false);

                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i].Values<DashboardItem>("DashboardItem").Single();
                    // For i = 3 the expected tuple is ("Old3", 13.0, 20.0); for i = 1 it is
                    // ("Old1", 17.0, 20.0) because of the set-value component.
                    Assert.Equal(("Old" + i, i == 1 ? 17.0 : 10.0 + i, 20.0), (item.Name, item.Value, item.MaxValue));
                }
                Assert.Equal(("Old0", 10.0, 20.0), (deconstruct.Values<string>("Name").Single(), deconstruct.Values<double>("Value").Single(), deconstruct.Values<double>("_MaxValue").Single()));
                Assert.All(props.Select(p => p.Values<DashboardProperties>("Properties").Single()), p => Assert.Equal(("Props", 321), (p.Name, p.Width)));
                // The dummy's output named "-" must still carry exactly one properties object.
                Assert.Single(dummy.Values<DashboardProperties>("-"));
                foreach (var heir in heirs)
                {
                    var h = heir.Values<DashboardItem>("DashboardItem").Single();
                    Assert.Equal(("Base", "area", 5.0, "kWh", 2, false, 15.0), (h.Name, h.Description, h.Value, h.Units, h.Digits, h.ShowChildren, h.Targets.Single().Value));
                    Assert.Equal(heir.Params.Input.Any(p => p.Name == "_pinPreview"), h.PinnedPreview == DashboardItem.PinPreviewMode.AlwaysOn);
                }
                Assert.Equal("Old", heirs[0].Values<DashboardItem>("DashboardItem").Single().PreferredBakeLayer);

                // the obsolete Show draws the items' bars in the viewport, and nothing once locked
                Assert.True(GreenPixels() > 1000);
                // ... none once its Enable input is false, and again once it is true
                show.Set("_Enable", false);
                // The changed Enable input takes effect only after a new solution.
                doc.NewSolution(false);
                Assert.Equal(0, GreenPixels());
                show.Set("_Enable", true);
                doc.NewSolution(false);
                Assert.True(GreenPixels() > 1000);
                // No new solution runs here: locking alone must clear the Show's drawing.
                show.Locked = true;
                Assert.Equal(0, GreenPixels());
            });
        }
    }
}

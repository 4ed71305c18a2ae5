using System.Drawing;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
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
            var proxy = Instances.ComponentServer.ObjectProxies.Single(p => p.Type.Name == type);
            Assert.Equal(GH_Exposure.hidden, proxy.Exposure);
            var component = (GH_Component)proxy.CreateInstance();
            doc.AddObject(component, false);
            return component;
        }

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
                var items = new[] { "GH_Dashboard_ConstructItemOBSOLETE", "GH_Dashboard_ConstructItem_OBSOLETE", "GH_Dashboard_ConstructItem2",
                    "GH_Dashboard_ConstructItem_ALSO_ALSO_OBSOLETE", "GH_Dashboard_ConstructItem_ALSO_ALSO_ALSO_OBSOLETE" }.Select((type, i) =>
                {
                    var c = Place(doc, type);
                    c.Set("Name", "Old" + i);
                    c.Set("Value", 10.0 + i);
                    c.Set("_MaxValue", 20.0);
                    c.Set("_Color", Color.FromArgb(0, 200, 0));
                    return c;
                }).ToArray();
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
                var setValue = Place(doc, "GH_Dashboard_SetItemValueOBSOLETE");
                setValue.Input("DashboardItem").AddSource(items[1].Output("DashboardItem"));
                setValue.Set("Value", 17.0);
                var show = Place(doc, "GH_Dashboard_Show_OBSOLETE");
                foreach (var item in items)
                    show.Input("Items").AddSource(item.Output("DashboardItem"));
                show.Input("_Properties").AddSource(props[2].Output("Properties"));
                doc.NewSolution(false);

                for (int i = 0; i < items.Length; i++)
                {
                    var item = items[i].Values<DashboardItem>("DashboardItem").Single();
                    Assert.Equal(("Old" + i, i == 1 ? 17.0 : 10.0 + i, 20.0), (item.Name, item.Value, item.MaxValue));
                }
                Assert.Equal(("Old0", 10.0, 20.0), (deconstruct.Values<string>("Name").Single(), deconstruct.Values<double>("Value").Single(), deconstruct.Values<double>("_MaxValue").Single()));
                Assert.All(props.Select(p => p.Values<DashboardProperties>("Properties").Single()), p => Assert.Equal(("Props", 321), (p.Name, p.Width)));
                Assert.Single(dummy.Values<DashboardProperties>("-"));

                // the obsolete Show draws the items' bars in the viewport, and nothing once locked
                Assert.True(GreenPixels() > 1000);
                show.Locked = true;
                Assert.Equal(0, GreenPixels());
            });
        }
    }
}

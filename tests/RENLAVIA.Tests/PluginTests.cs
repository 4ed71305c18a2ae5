/*
 * Loads the plugin inside the host and checks its registration with the Grasshopper component
 * server. The library's version, assembly and icon come first. Then every concrete document-object
 * type in the plugin assembly, plus the item parameter, must have exactly one proxy with the
 * RENLAVIA category, a name prefix, a subcategory and an icon. A type is hidden exactly when it is
 * marked obsolete. Finally, every static Bitmap property on the Icons class of both assemblies
 * must load.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Dashboards;
using RENLAVIA.CorePublic.Setup;
using Xunit;

namespace RENLAVIA.Tests
{
    public class PluginTests
    {
        [Fact]
        public void PluginLoadsWithItsComponents()
        {
            Host.Run(() =>
            {
                var server = Instances.ComponentServer;
                var plugin = typeof(RENLAVIA.Dashboards.Components.GH_Dashboard_Show).Assembly;
                var library = server.Libraries.Single(l => l.Name == "RENLAVIA Dashboards");
                // The library must report the shared assembly version and come from the plugin's
                // own assembly.
                Assert.Equal((ConfigCorePublic.AssemblyVersion, plugin, true), (library.Version, library.GetType().Assembly, library.Icon.Width > 0));

                // every component of the build and the item parameter, each once, named, in RENLAVIA, with an icon
                var types = plugin.GetTypes().Append(typeof(GH_DashboardItemParam))
                    .Where(t => typeof(IGH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract).ToList();
                // A floor, not an exact count, so adding components keeps this passing.
                Assert.True(types.Count >= 27);
                foreach (var type in types)
                {
                    var proxy = server.ObjectProxies.Single(p => p.Type == type);
                    // Hidden exactly when the name contains OBSOLETE or the type carries
                    // [Obsolete].
                    Assert.Equal(("RENLAVIA", type.Name.Contains("OBSOLETE") || type.IsDefined(typeof(System.ObsoleteAttribute))), (proxy.Desc.Category, proxy.Exposure == GH_Exposure.hidden));
                    Assert.Matches(type == typeof(GH_DashboardItemParam) ? "^Param " : "^LINK ", proxy.Desc.Name);
                    Assert.NotEmpty(proxy.Desc.SubCategory);
                    Assert.True(proxy.Icon.Width > 0, type.Name);
                }

                // every icon both resource classes hand out loads as a bitmap
                foreach (var icons in new[] { plugin, typeof(DashboardItem).Assembly }.Select(a => a.GetTypes().Single(t => t.Name == "Icons")))
                    foreach (var icon in icons.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(p => p.PropertyType == typeof(Bitmap)))
                        Assert.True(((Bitmap)icon.GetValue(null)).Width > 0, icon.Name);
            });
        }
    }
}

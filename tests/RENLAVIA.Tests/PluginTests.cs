using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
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
                var proxies = Instances.ComponentServer.ObjectProxies.Where(p => p.Desc.Category == "RENLAVIA").ToList();
                Assert.Contains(Instances.ComponentServer.Libraries, l => l.Name == "RENLAVIA Dashboards");
                Assert.Same(typeof(RENLAVIA.Dashboards.Components.GH_Dashboard_Show).Assembly, proxies.First(p => p.Desc.Name == "LINK Dashboard Item").Type.Assembly);
            });
        }
    }
}

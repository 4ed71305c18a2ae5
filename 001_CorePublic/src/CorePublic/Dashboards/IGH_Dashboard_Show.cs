/*
 * Settings a dashboard display exposes: a logo display mode, a draw channel, and a separate
 * channel for 3d drawing.
 */
using Grasshopper.Kernel;
using Rhino.FileIO;
using static RENLAVIA.CorePublic.Dashboards.Dashboard;

namespace RENLAVIA.CorePublic.Dashboards
{
    public interface IGH_Dashboard_Show
    {
        public LogoDisplay LogoDisplay { get; set; }
        public DrawChannel DrawChannel { get; set; }
        public DrawChannel DrawChannel3d { get; set; }
    }
}

/*
 * Describes the Dashboards plug-in assembly to Grasshopper. Its name, version, description and
 * icon come from shared configuration and resources, and its Id is one fixed GUID.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Setup;
using RENLAVIA.Dashboards.Resources;

namespace RENLAVIA.Dashboards
{
    /// <summary>
    /// What Grasshopper shows of this plug-in when it loads the .gha.
    /// </summary>
    public class DashboardsInfo : GH_AssemblyInfo
    {
        public override string Name => ConfigCorePublic.ProjectName + " " + ConfigCorePublic.Subcategories.Dashboard;
        public override string Version => ConfigCorePublic.AssemblyVersion;
        /// <summary>
        /// Whitespace is trimmed from both ends of the configured suffix before it serves as the
        /// description.
        /// </summary>
        public override string Description => ConfigCorePublic.DashboardSuffix.Trim();
        public override Bitmap Icon => Icons.dashboard_io;
        public override Guid Id => new Guid("5d1b2c4e-7f3a-4b8e-9c61-2a0d8e4f7b13");
    }
}

/*
 * Abstract base for persistent Grasshopper parameters whose data is IGH_Goo. It adds
 * ConfigCorePublic.LINKSuffix("") to the given description and files the parameter under
 * ConfigCorePublic.ProjectName with the given subcategory. It also offers one shared icon to
 * derived parameters.
 */
using Grasshopper;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Setup;
using System.Drawing;
using Grasshopper.Kernel.Parameters;

namespace RENLAVIA.CorePublic.Dashboards.Abstract
{
    public abstract class EP_DashboardItemParamBase<T> : GH_PersistentParam<T> where T : class, Grasshopper.Kernel.Types.IGH_Goo
    {
        protected string guidPrefix = "0"; // For overrride.
        public EP_DashboardItemParamBase(
            string name,
            string nickname,
            string description,
            string subcategory)
            : base(
                  name,
                  nickname,
                  description + ConfigCorePublic.LINKSuffix(""),
                  ConfigCorePublic.ProjectName,
                  subcategory)
        { }
        /// <summary>
        /// Protected so derived parameters can use the same dashboard-item icon.
        /// </summary>
        protected Bitmap IconDashboardItemParam
        {
            get
            {
                return Resources.Icons.DashboardItem_Param;
            }
        }
    }
}

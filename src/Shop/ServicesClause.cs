/*
 * Sets the breadcrumb for the online service terms page. The page loads no data, so the breadcrumb
 * is its only content setup.
 */
using System.Data.SqlClient;
using Carpa.Web.Script;

namespace MisaLio.Shop
{
    /// <summary>
    /// 在线服务条款
    /// </summary>
    public class ServicesClause : Page
    {
        /// <summary>
        /// 在线服务条款初始化
        /// </summary>
        #region Detail
        public override void Initialize()
        {
            base.Initialize();

            //首页相关信息初始化
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "服务条款" }, new string[] { Context.ConvertUrl("~/Main.gspx") });

        }
        #endregion
    }
}

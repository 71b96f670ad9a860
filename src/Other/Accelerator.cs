/*
 * Page whose only setup beyond the base is a two-step breadcrumb in Context["pagePath"], with the
 * first step linking back to Main.gspx.
 */
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    //网页加速器
	public class Accelerator : Carpa.Web.Script.Page
	{
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "网页加速器" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
        }
    }
}

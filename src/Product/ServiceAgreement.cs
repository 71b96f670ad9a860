/*
 * Page whose only setup is a two-step breadcrumb in Context["pagePath"], with the first step
 * linking back to Main.gspx.
 */
using Carpa.Web.Ajax;

namespace MisaLio.Product
{
    //服务条款和隐私声明
	public class ServiceAgreement : Carpa.Web.Script.Page
	{
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "服务条款" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
        }
    }
}

/*
 * Page whose only setup is a two-step breadcrumb in Context["pagePath"], with the first step
 * linking back to Main.gspx.
 */
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    //安全声明	
    public class SecurityAnnounce : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "安全保障" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
        }
    }
}

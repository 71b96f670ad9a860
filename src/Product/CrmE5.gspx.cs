/*
 * Sets a three-level breadcrumb: the middle entry has an empty URL and the last entry points back
 * to CrmE5.gspx itself.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Product
{
    public class CrmE5 : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线CRM E5" }, new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/CrmE5.gspx") });
        }
    }
}

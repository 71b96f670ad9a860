/*
 * Sets a three-level breadcrumb whose middle entry has an empty URL and whose last entry links to
 * G3EShop0.gspx rather than to this page.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Product
{
    public class G3EShop0old : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "产品介绍", "在线进销存旺店助手" }, new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/G3EShop0.gspx") });
        }
    }
}

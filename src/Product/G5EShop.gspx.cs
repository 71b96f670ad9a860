/*
 * Sets a three-level breadcrumb whose middle entry has an empty URL and whose last entry links
 * back to G5EShop.gspx itself.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Product
{
    public class G5EShop : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "产品介绍", "在线进销存G5网店版" }, new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/G5EShop.gspx") });
        }
    }
}

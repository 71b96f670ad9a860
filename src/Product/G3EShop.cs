/*
 * Sets the breadcrumb for the G3 online-shop product page. The middle crumb has no link.
 */
using Carpa.Web.Script;

namespace MisaLio.Product
{
    public class G3EShop : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "产品介绍", "在线进销存G3网店版" }, new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/G3EShop.gspx") });

        }
    }
}

/*
 * Two product pages that only set a breadcrumb path. Each pairs three captions with three URLs,
 * and the middle entry has an empty URL.
 */
using Carpa.Web.Script;

namespace MisaLio.Product
{
    public class G5 : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "产品介绍", "在线进销存G5"}, new string[]{Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/G5.gspx")});
        }
    }

    public class CrmE3 : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线CRM E3" }, new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/CrmE3.gspx") });
        }
    }
}

/*
 * A disclaimer page whose only work is to set a two-level breadcrumb, with the first level linking
 * back to the main page.
 */
using Carpa.Common;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Web.JavaScript;


namespace MisaLio.Product
{
    public class DeclarePage : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "免责声明" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
        }
    }
}

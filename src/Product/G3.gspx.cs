/*
 * A page that sets a three-crumb breadcrumb: home, a product introduction crumb with an empty URL,
 * and a link back to this same page.
 */
namespace MisaLio.Product
{
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;

	public class G3 : Page
	{
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "产品介绍", "在线进销存G3" }, 
                new string[] {
                Context.ConvertUrl("~/Main.gspx"),
                "",
                Context.ConvertUrl("~/Product/G3.gspx") },
                new string[0]);
        }
	}
}

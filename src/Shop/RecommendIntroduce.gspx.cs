/*
 * A page that only sets a two-crumb breadcrumb: a home link followed by the current page's title
 * crumb.
 */
namespace MisaLio.Shop
{
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;

	public class RecommendIntroduce : Page
	{
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "推荐有礼" },
                new string[] { Context.ConvertUrl("~/Main.gspx") },
                new string[0]);
        }
	}
}

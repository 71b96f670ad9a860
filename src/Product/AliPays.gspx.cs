/*
 * A page that only adds a two-crumb breadcrumb: a home link and an untitled second crumb with no
 * URL.
 */
namespace MisaLio.Product
{
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;

	public class AliPays : Page
	{
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "" },
                new string[] { Context.ConvertUrl("~/Main.gspx") },
                new string[0]);
        }
	}
}

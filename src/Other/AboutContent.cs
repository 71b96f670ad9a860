/*
 * Sets the breadcrumb path for the about page, linking back to the home page.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class AboutContent : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "成长足迹" }, new string[] { Context.ConvertUrl("~/Main.gspx") });

        }
    }
}

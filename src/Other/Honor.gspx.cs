/*
 * Sets a breadcrumb of two names paired with one URL, Main.gspx for the first name.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Other
{
    public class Honor : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "公司荣誉" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }
    }
}

/*
 * Sets the breadcrumb for the contact page, passing two titles and one URL, the Main.gspx home
 * page.
 */
using Carpa.Web.Script;
using Carpa.Web.Script.Content;

namespace MisaLio.Other
{
    /// <summary>
    /// ContactInfo 的摘要说明
    /// </summary>
    public class ContactInfo : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            this.Context["pagePath"] = AppUtils.CreatePathObject
                                               (new string[] { "首页", "联系我们" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }
    }
}

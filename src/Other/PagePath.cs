/*
 * Derives breadcrumb display values from the pagePath object an earlier page set, or from a
 * home-only default built here when none exists. show is false only when path1 reads false. count
 * picks the CSS classes for link2 to link4, so the last entry gets PagePathFont and earlier ones
 * Gray2Link.
 */
using Carpa.Web.Script;
using MisaLio.Member;

namespace MisaLio.Other
{
    /// <summary>
    /// PagePath 的摘要说明
    /// </summary>
    public class PagePath : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            if (Context["pagePath"] == null)
            {
                this.Context["pagePath"] = AppUtils.CreatePathObject
                                               (new string[] { "首页" }, new string[] { Context.ConvertUrl("~/Main.gspx") }); // 路径
                this.Context["link2"] = "Gray2Link";
                this.Context["link3"] = "Gray2Link";
                this.Context["link4"] = "PagePathFont";
            }

            IHashObject path = (IHashObject)Context["pagePath"];

            if (path["path1"].ToString() == "false")
                Context["show"] = false;//是否显示
            else
                Context["show"] = true;


            // Example: count 3 gives link2 Gray2Link, link3 PagePathFont and link4 empty. Count 5
            // is styled like 4, and any other count leaves the link values unchanged.
            if (path["count"].ToString() == "2")
            {
                Context["link2"] = "PagePathFont";
                Context["link3"] = "";
                Context["link4"] = "";
            }
            else if (path["count"].ToString() == "3")
            {
                Context["link2"] = "Gray2Link";
                Context["link3"] = "PagePathFont";
                Context["link4"] = "";
            }
            else if (path["count"].ToString() == "4")
            {
                Context["link2"] = "Gray2Link";
                Context["link3"] = "Gray2Link";
                Context["link4"] = "PagePathFont";
            }
            else if (path["count"].ToString() == "5")
            {
                Context["link2"] = "Gray2Link";
                Context["link3"] = "Gray2Link";
                Context["link4"] = "PagePathFont";
            }

        }
    }
}

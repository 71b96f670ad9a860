/*
 * Fills the customer reviews page: a breadcrumb, ad pictures and links from appSettings, a paged
 * feedback source, company news from OtherHelper with arguments 2 and 6, and the five newest
 * customer awards.
 */
using Carpa.Web.Script;
using System.Configuration;

namespace MisaLio.Other
{
    /// <summary>
    /// Customerfb 的摘要说明
    /// </summary>
    public class Customerfb : Page
    {
        

        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject
                                               (new string[] { "首页", "用户评价" }, new string[] { Context.ConvertUrl("~/Main.gspx") });

            Context["pics"] = ConfigurationManager.AppSettings["MainPageAdPics"];
            Context["links"] = ConfigurationManager.AppSettings["MainPageAdLinks"];
            Context["list1"] = new CustomerfbDataSource();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
                Context["list2"] = OtherHelper.QueryRecentCompanyNews(dbHelper, 2, 6);
            Context["list3"] = new CustomerawardDataSource().DoQuery(5);
        }

    }
}

/*
 * Shows a video tutorial list filtered by product. Initialize reads productid from the request.
 * For values 0 to 5 it picks a breadcrumb path and a heading. It always binds a
 * VideoListDataSource built from the same number to Context["list"]. VideoListParam is a
 * serializable holder for one product id.
 */
using System;
using Carpa.Common;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    public partial class VideoList : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            // Convert.ToUInt64 turns a missing productid (null) into 0, which selects the general
            // list. Non-numeric or negative text throws instead.
            ulong index = Convert.ToUInt64(Request["productid"]);
           
            // Each product case passes parallel title and URL arrays. The second-level entry and
            // the final entry (the current page) get empty URLs; only the home page and the
            // product page are linked.
            switch (index)
            {
                case 0:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                          new string[] { "首页", "视频教程列表" },
                          new string[] { this.Context.ConvertUrl("~/Main.gspx"), "" }
                          );
                    Context["productname"] = "视频教程列表";
                    break;
                case 1:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                          new string[] { "首页", "在线服务", "在线进销存G3", "视频教程列表" },
                          new string[] { this.Context.ConvertUrl("~/Main.gspx"), "",this.Context.ConvertUrl("~/Product/G3.gspx"),""}
                          );
                    Context["productname"] = "在线进销存G3";
                    break;
                case 2:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                         new string[] { "首页", "在线服务", "在线进销存G5", "视频教程列表" },
                         new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/G5.gspx"), "" }
                         );
                    Context["productname"] = "在线进销存G5";
                    break;
                case 3:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                         new string[] { "首页", "在线服务", "在线CRM E3", "视频教程列表" },
                         new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/CrmE3.gspx"), "" }
                         );
                    Context["productname"] = "在线CRM E3";
                    break;
                case 4:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                          new string[] { "首页", "在线服务", "在线CRM E5", "视频教程列表" },
                          new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/CrmE5.gspx"), "" }
                          );
                    Context["productname"] = "在线CRM E5";
                    break;
                case 5:
                    Context["pagePath"] = AppUtils.CreatePathObject(
                         new string[] { "首页", "在线服务", "在线进销存G3网店版", "视频教程列表" },
                         new string[] { this.Context.ConvertUrl("~/Main.gspx"), "", this.Context.ConvertUrl("~/Product/G3EShop.gspx"), "" }
                         );
                    Context["productname"] = "在线进销存G3网店版";
                    break;
                // Values above 5 set neither pagePath nor productname, yet the data source below
                // still receives them.
                default:
                    break;
            }

            Context["list"] = new VideoListDataSource(index);

        }

      

    }
    [Serializable]
    public class VideoListParam
    {
        public ulong productid;
    }
}

/*
 * Builds a video tutorial page. The product id from the query picks the breadcrumb, the product
 * name and the video subfolder. The HTML-encoded file name from the query is joined onto that
 * folder to form one address, which is used both for the Flash player markup and for the download
 * link. The player script, the player and the videos are all taken from the application's Video
 * folder.
 */
using System;
using Carpa.Web.Script;
using Carpa.Common;


namespace MisaLio.Other
{
    public class VideoDetails : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The file query value must be present, because calling ToString on a missing
                // value throws a NullReferenceException.
                string fileName = Request["file"].ToString();
                // Convert.ToUInt64 returns 0 when productid is missing and throws when the text is
                // not numeric.
                ulong productId = System.Convert.ToUInt64(Request["productid"]);
                // Stays empty for the two CRM cases and for any unmatched id. The address then
                // gets no subfolder, only the slash added below between the folder and the file
                // name.
                string filePath = "";

                // The id is narrowed to int so it can be compared with the enum cases. Each case
                // sets a breadcrumb whose second level has an empty link, and sets the product
                // name shown on the page.
                switch ((int)productId)
                {
                    case (int)HomeProductName.Jxc:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线进销存G3", "视频教程" },
                                                                        new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/G3.gspx"), "" });
                        Context["productname"] = "在线进销存G3";
                        filePath = "G3";
                        break;
                    case (int)HomeProductName.JxcG5:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线进销存G5", "视频教程" },
                                                                        new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/G5.gspx"), "" });
                        Context["productname"] = "在线进销存G5";
                        filePath = "G5";
                        break;
                    case (int)HomeProductName.Crm:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线CRM E3", "视频教程" },
                                                                        new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/CrmE3.gspx"), "" });
                        Context["productname"] = "在线CRM E3";
                        break;
                    case (int)HomeProductName.CrmE5:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线CRM E5", "视频教程" },
                                                                        new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/CrmE5.gspx"), "" });
                        Context["productname"] = "在线CRM E5";
                        break;
                    case (int)HomeProductName.EShop:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线服务", "在线进销存G3网店版", "视频教程" },
                                                                        new string[] { Context.ConvertUrl("~/Main.gspx"), "", Context.ConvertUrl("~/Product/G3EShop.gspx"), "" });
                        Context["productname"] = "在线进销存G3网店版";
                        filePath = "G3Eshop";
                        break;
                    // For an unmatched id, pagePath and productname are not set here and filePath
                    // stays empty.
                    default:
                        break;
                }


                Context["title"] = "视频教程 - " + Request["title"];
                string videoFolder = AppUtils.ConvertToAbsoluteUrl(Request.ApplicationPath + "/Video/");
                Context["content1"] = "<script type='text/javascript' src='" + videoFolder + "swfobject.js'></script>";
                // The player size in pixels, shared by the object element and the embed element so
                // both render at 625 by 490.
                const string width = "625";
                const string height = "490";
                string title = "视频演示";
                //path	视频源文件
                string path = videoFolder + filePath + '/' + System.Web.HttpUtility.HtmlEncode(fileName);	//视频播放地址
                //config	播放器配置选项
                string config = "1:自动播放|0:连续播放|100:默认音量|2:控制栏位置|2:控制栏显示|0x000033:主体颜色|60:主体透明度|0x66ff00:光晕颜色|0xffffff:图标颜色|0xffffff:文字颜色|:logo文字|:logo地址|:结束swf地址";
                // The object element serves ActiveX-based browsers and the nested embed element
                // serves plugin-based ones. Both receive the same player, size and FlashVars.
                string content = "<div id='flashcontent'></div>";
                content += "<object classid='clsid:d27cdb6e-ae6d-11cf-96b8-444553540000' codebase='http://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=6,0,0,0' width='" + width + "' height='" + height + "'>";
                content += "<param name='movie' value='" + videoFolder + "player.swf'><param name='quality' value='high'>";
                content += "<param name='menu' value='false'><param name='wmode' value='opaque'>";
                // FlashVars passes the video address, the title and the pipe-separated config
                // string to the player as query-style parameters.
                content += "<param name='FlashVars' value='vcastr_file=" + path + "&vcastr_title=" + title + "&vcastr_config=" + config + "'>";
                content += "<embed src='" +
                    videoFolder +
                    "player.swf' wmode='opaque'  FlashVars='vcastr_file=" + path +
                    "&vcastr_title=" + title +
                    "&vcastr_config=" + config + "'  menu='false' quality='high' width='" + width + "' height='" + height + "'  type='application/x-shockwave-flash' pluginspage='http://www.macromedia.com/go/getflashplayer' />";
                content += "</object>";

                Context["content"] = content;
                // The download link is the same address that the player streams from.
                Context["downUrl"] = path;
            }
        }
    }

}

/*
 * Page that lists tutorial videos for the product id given as its run parameter. Products 1 to 5
 * share one fixed list of twelve titles and .flv files, and any other id gets an empty list. Each
 * entry links to VideoDetails.gspx with the product, file and title. MoreUrl points to the full
 * video list.
 */
using System;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
	public class VideoTeach : Carpa.Web.Script.Page
	{
        public override void Initialize()
        {
            base.Initialize();
            UInt64 productId = Convert.ToUInt64(Context.RunParams);
            Context["MoreUrl"] = "~/Other/VideoList.gspx?productid=" + productId;
            Carpa.Web.Script.HashObjectList list = new Carpa.Web.Script.HashObjectList();
            string[] title;
            string[] url;
            switch (productId)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    title = new string[] { "1.注册网上管家婆", "2.期初建账", "3.录入业务单据", "4.查账", "5.注册网店", "6.下载网店商品信息", "7.网店销售处理", "8.网店销售查询", "9.网店发货（拣货）", "10.网店发货（发货）", "11.网店收款处理", "12.网店业务统计" };
                    url = new string[] { "1.flv", "2.flv", "3.flv", "4.flv", "5.flv", "6.flv", "7.flv", "8.flv", "9.flv", "10.flv", "11.flv", "12.flv" };
                    break;
                default:
                    title = new string[] { };
                    url = new string[] { };
                    break;

            }
            // title and url are parallel arrays and must stay the same length, since url[i] is
            // read for each title.
            for (int i = 0; i < title.Length; i++)
            {
                Carpa.Web.Script.HashObject info = new Carpa.Web.Script.HashObject();
                info["title"] = title[i];
                // Ampersands are written as the entity "&amp;", which markup reads back as "&".
                // For product 3 the first entry gives "...?productid=3&amp;file=1.flv&amp;title="
                // followed by the first title.
                info["url"] = "~/Other/VideoDetails.gspx?productid=" + productId.ToString() + "&amp;file=" + url[i] + "&amp;title=" + title[i];
                list.Add(info);
            }
            Context["list"] = list;
        }
    }
}

/*
 * Page that fills Context["list"] with a fixed set of three links, each a title/url pair built by
 * CreateLinkItem. Two of the links point to pages of this site and one points to an external
 * address.
 */
using Carpa.Web.Ajax;
using Carpa.Web.Script.UI;
using Carpa.Common;
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class HonorRightBlock : Carpa.Web.Script.Page
    {
        // init block
        public override void Initialize()
        {
            base.Initialize();
            Context["list"] = QueryAboutCalmebexList();
        }

        private IHashObjectList QueryAboutCalmebexList()
        {
            IHashObjectList list = new HashObjectList();
            list.Add(CreateLinkItem("关于恒远", "~/Other/AboutCalmebex.gspx"));
            list.Add(CreateLinkItem("成长足迹", "~/Other/AboutContent.gspx"));
            list.Add(CreateLinkItem("恒远企业文化", "http://www.vendor.example/SubSystem/culture/index.html"));
            return list;
        }

        private IHashObject CreateLinkItem(string info, string url)
        {
            IHashObject item = new HashObject();
            item["title"] = info;
            item["url"] = url;
            return item;
        }


    }
}

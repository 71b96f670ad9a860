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
            list.Add(CreateUpdateLog("关于恒远", "~/Other/AboutCalmebex.gspx"));
            list.Add(CreateUpdateLog("成长足迹", "~/Other/AboutContent.gspx"));
            list.Add(CreateUpdateLog("恒远企业文化", "http://www.vendor.example/SubSystem/culture/index.html"));
            return list;
        }

        private IHashObject CreateUpdateLog(string info, string url)
        {
            IHashObject ihash = new HashObject();
            ihash["title"] = info;
            ihash["url"] = url;
            return ihash;
        }


    }
}

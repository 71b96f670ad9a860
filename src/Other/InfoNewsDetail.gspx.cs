/*
 * Shows one announcement item chosen by the Id request parameter. A zero id, or an id with no
 * record, sends the visitor back to the announcement list. Otherwise the item, its title and
 * keywords go into the context, along with whether the user is a manager. DeleteInfoNews hands
 * deletion to EditInfoNewsHelper.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Other
{
    public class InfoNewsDetail : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "管家婆公告", "正文" }, new string[] { this.Context.ConvertUrl("~/Main.gspx"), this.Context.ConvertUrl("~/Other/InfoNews.gspx") });

            // A parsed value of 0 is treated as no id.
            ulong id = DbHelper.ParseCuid(this.RequestParams["Id"]);
            if (id == 0)
            {
                this.Context.Response.Redirect(this.Context.ConvertUrl("~/Other/InfoNews.gspx"));
                // The return skips the rest of Initialize after the redirect, so no login check or
                // query runs.
                return;
            }

            // The login check runs only after the id check, so a bad id redirects before it.
            Member.MemberHelper.CheckLoginInfo();
            this.Context["isManager"] = AppUtils.LoginUserIsManager;
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                var infoNews = EditInfoNewsHelper.QueryInfoNews(dbHelper, id);
                if (infoNews == null)
                {
                    this.Context.Response.Redirect(this.Context.ConvertUrl("~/Other/InfoNews.gspx"));
                    return;
                }
                this.Context["infoNews"] = infoNews;
                this.Context["title"] = infoNews["title"];
                this.Context["keyWords"] = infoNews["keywords"];
            }
        }

        [WebMethod]
        public void DeleteInfoNews(ulong id)
        {
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                EditInfoNewsHelper helper = new EditInfoNewsHelper();
                helper.DeleteInfoNews(dbHelper, id);
            }
        }
    }
}

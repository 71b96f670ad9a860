/*
 * Loads a list of forum issues for a page whose run parameters arrive as one space-separated
 * string, count first and height second, then adds a thread link and a shortened title to each row
 * as it renders.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.Script.UI;

namespace MisaLio.Forum
{
    public class RecentIssues : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // Expects at least two tokens, e.g. "10 300" gives a count of 10 and a height of
                // "300"; fewer tokens throw IndexOutOfRangeException, and a non-numeric first
                // token makes Convert.ToInt32 throw.
                string[] param = Context.RunParams.ToString().Split(' ');
                Context["height"] = param[1];
                Context["list"] = ForumHelper.QueryCommendIssueList(dbHelper, Convert.ToInt32(param[0]));
            }
        }
        void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            IHashObject issue = (IHashObject)e.RowData;
            issue["threadurl"] = Context.ConvertUrl("~/Forum/ShowThread.gspx?Id=" + issue["issueids"]);
            string title = issue["title"] as string;
            // Titles longer than 15 characters are cut to 12 characters plus "...", so a
            // 20-character title shows as 15 characters; hint always gets the untouched title,
            // short or null ones included.
            if (!string.IsNullOrEmpty(title) && title.Length > 15)
            {
                issue["title"] = title.Substring(0, 12) + "...";
            }
            issue["hint"] = title;
        }
    }
}

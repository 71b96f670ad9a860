/*
 * Shows one forum category and its boards. Initialize checks the Id request parameter, loads the
 * category and its board list into the page context and sets the title, then the row-rendering
 * handler adds links to each board row. A missing or zero Id and an unknown category both stop the
 * page with an exception before anything is rendered.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.Script.UI;

namespace MisaLio.Forum
{
    public class ShowClassified : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            // ParseCuid yielding 0 is treated as no category given, so an Id that parses to 0 is
            // rejected the same way as a missing one.
            ulong myId = DbHelper.ParseCuid(RequestParams["Id"]);
            if (myId == 0)
            {
                throw new Exception("没有指定类别！");
            }
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObject classified =ForumHelper.QueryClassified(dbHelper,myId);
                if (classified ==null)
                {
                    throw new Exception("找不到分类！");
                }
                classified["classifiedurl"] = Context.ConvertUrl("~/Forum/ShowClassified.gspx?Id="+myId);
                classified["forumindexurl"] = Context.ConvertUrl("~/Forum/BoardList.gspx");
                Context["classified"] = classified;
                Context["boardList"] = ForumHelper.QueryBoardList(dbHelper,myId);
                Context["title"] = classified["name"];
            }
        }
        void DoRowRendering(object sender, RowRenderingEventArgs e)
        {
            IHashObject boardData = (IHashObject)e.RowData;
            // Each board row links to ShowBoard by its own id column.
            boardData.Add("boardurl",Context.ConvertUrl( "~/Forum/ShowBoard.gspx?Id=" + boardData["id"]));
            // The latest-issue link is added only when both columns exist and are not database
            // NULL, so a board without posts gets no latestissueurl key at all.
            if (boardData.ContainsKey("latestissueid")
                && boardData.ContainsKey("latestissuetitle")
                && boardData["latestissueid"] != DBNull.Value
                && boardData["latestissuetitle"] != DBNull.Value)
            {
                boardData.Add("latestissueurl", Context.ConvertUrl( "~/Forum/ShowThread.gspx?Id="+boardData["latestissueid"]));
            }
        }
    }
}

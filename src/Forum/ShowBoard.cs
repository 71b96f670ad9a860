/*
 * Renders one forum board. It reads the board id from the request, loads the board's name, and
 * binds a paged list of its top-level issues. The list can be filtered by title, content or author
 * when the search fields are filled in. A row-rendering handler adds the reply/view text and the
 * thread link to each row.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;

namespace MisaLio.Forum
{
    public class ShowBoard : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            // The board id comes from the Id request parameter. Lookup and paging both use this
            // value.
            ulong boardId = DbHelper.ParseCuid(RequestParams["Id"]);

            Context["ForumName"] = ForumHelper.ForumName;
            Context["id"] = boardId;
            Context["hasLogin"] = AppUtils.HasLogin;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObject boardInfo = ForumHelper.QueryBoardInfo(dbHelper, boardId);
                // An unknown board id stops the page with an error.
                if (boardInfo == null) throw new Exception("找不到论坛版块！");

                IHashObject hash = new HashObject();
                // The chained assignment gives the page title and the template's boardname the
                // same board name.
                hash["boardname"] = Context["title"] = boardInfo["name"];
                Context["boardInfo"] = hash;
                // Runs the member login check before the list is built.
                Member.MemberHelper.CheckLoginInfo();

                BoardDataSourceQueryParams queryParams = new BoardDataSourceQueryParams();
                queryParams.boardId = boardId;
                // The three search texts are read from the request. Any of them may be null or
                // empty, and that filter is then skipped.
                queryParams.title = Request["SearchTitle"];
                queryParams.author = Request["SearchAuthor"];
                queryParams.content = Request["searchContent"];
                Context["list"] = new BoardDataSource(queryParams);

                // The page counts as a search when at least one of the three filters has text.
                bool isSearch = (!string.IsNullOrEmpty(queryParams.title) || !string.IsNullOrEmpty(queryParams.content) ||
                    !string.IsNullOrEmpty(queryParams.author));
                Context["isSearch"] = isSearch;
            }
        }

        /// <summary>
        /// Runs for each row rendered in the list and adds display-only fields to that row.
        /// </summary>
        void DoServerRowRendering(object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<string, object> hash = (IDictionary<string, object>)e.RowData;

            // Shows replies and views together. For example, 3 replies and 40 views give "3/40".
            hash["replyandview"] = string.Format("{0}/{1}", hash["replynum"], hash["viewnum"]);
            // Links to the thread page using the row's issue id.
            hash["threadurl"] = Context.ConvertUrl("~/Forum/ShowThread.gspx?Id=" + hash["id"].ToString());
        }
    }

    /// <summary>
    /// Filter values passed from the page to BoardDataSource. A null or empty string turns that
    /// filter off.
    /// </summary>
    public class BoardDataSourceQueryParams
    {
        public ulong boardId = 0;
        public string title = null;
        public string author = null;
        public string content = null;
    }

    public class BoardDataSource : SqlPagerDataSource<BoardDataSourceQueryParams>
    {
        public BoardDataSource(BoardDataSourceQueryParams queryParams)
            : base(AppUtils.ConnectionString)
        {
            this.queryParams = queryParams;
        }

        /// <summary>
        /// Builds the paging SELECT for one board, leaving out deleted posts and replies.
        /// </summary>
        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            dbHelper.AddParameter("@boardid", queryParams.boardId);
            // The {0} slot receives the optional filter clauses. Pinned threads sort first, then
            // the most recently active ones.
            string sql = @"select a.id,a.viewnum,a.replynum,a.istop,a.isbest,
                       a.title,a.adddatetime,a.latestRepliedDatetime,
                       b.name username,c.name latestrepliedusername, 
                       ifnull(latestRepliedDatetime, adddatetime) orderdatetime 
                from issue a 
                left join user b on a.userid=b.id 
                left join user c on a.latestreplieduserid=c.id 
                where a.boardid=@boardid and a.isdeleted=0 and a.replyissueid=0 {0}
                order by a.istop desc, orderdatetime desc";
            // Each non-empty filter adds an AND clause and binds its own parameter. All filters
            // given must match together.
            string where = string.Empty;
            if (!string.IsNullOrEmpty(queryParams.title))
            {
                where += " and a.title like @title ";
                // The user's text is turned into a LIKE pattern by AppUtils.GetLikeStr, then bound
                // as a parameter.
                dbHelper.AddParameter("@title", AppUtils.GetLikeStr(queryParams.title));
            }
            if (!string.IsNullOrEmpty(queryParams.content))
            {
                where += " and a.content like @content ";
                dbHelper.AddParameter("@content", AppUtils.GetLikeStr(queryParams.content));
            }

            if (!string.IsNullOrEmpty(queryParams.author))
            {
                where += " and b.name like @author ";
                dbHelper.AddParameter("@author", AppUtils.GetLikeStr(queryParams.author));
            }

            // With no filters, the empty string takes the {0} slot and the query lists the whole
            // board.
            sql = string.Format(sql, where);

            pagerParams.SelectClause = sql;
        }
    }
}

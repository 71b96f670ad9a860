/*
 * Renders one forum thread. Initialize finds the thread's root post, its board and that board's
 * category, and throws if any is missing; if the post is flagged deleted, it redirects to the
 * board instead. Otherwise it fills the context with breadcrumb links, the root post from
 * ShowThreadHelper, the reply count and a paged ThreadDataSource of replies, and counts a view on
 * full requests. A row handler numbers floors and maps a poster's score to a level image. A web
 * method deletes an issue inside a transaction.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Web.Script.Content;
using Carpa.Common;
using Carpa.Data;

namespace MisaLio.Forum
{
    public class ShowThread : DbPage
    {
        public override void Initialize()
        {
            base.Initialize();

            // The Id request parameter must be present and numeric, or ulong.Parse throws before
            // any database work.
            ulong threadIssueId = ulong.Parse(RequestParams["Id"]);

            MisaLio.Member.MemberHelper.CheckLoginInfo();
            Context["ForumName"] = "首页";
            Context["IsForumManager"] = AppUtils.LoginUserIsForumManager;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObject postIssueInfo = ForumHelper.QueryPostIssueInfoFromIssue(dbHelper, threadIssueId);
                if (postIssueInfo == null)
                {
                    throw new Exception("找不到贴子！");
                }
                IHashObject boardInfo = ForumHelper.QueryBoardInfo(dbHelper, DbHelper.ParseCuid(postIssueInfo["boardid"]));
                if (boardInfo == null)
                {
                    throw new Exception("找不到论坛板块！");
                }

                // Initialize returns right after the redirect, so none of the later context values
                // are set for a deleted thread.
                if ((bool)postIssueInfo["isdeleted"])
                {
                    Context.Response.Redirect(Context.ConvertUrl("~/Forum/ShowBoard.gspx?Id=" + boardInfo["id"].ToString()));
                    return;
                }


                ulong classifiedId = DbHelper.ParseCuid(boardInfo["classifiedid"]);
                IHashObject classifiedInfo = ForumHelper.QueryClassified(dbHelper, classifiedId);
                if (classifiedInfo == null)
                {
                    throw new Exception("找不到论坛分类！");
                }

                IHashObject postBoardInfo = new HashObject();
                postBoardInfo["forumindexurl"] = Context.ConvertUrl("~/Forum/BoardList.gspx");
                postBoardInfo["classifiedurl"] = Context.ConvertUrl("~/Forum/ShowClassified.gspx?Id=" + classifiedId.ToString());
                postBoardInfo["classifiedname"] = classifiedInfo["name"];
                postBoardInfo["boardurl"] = Context.ConvertUrl("~/Forum/ShowBoard.gspx?Id=" + boardInfo["id"].ToString());
                // Chained assignment: the board name goes into the breadcrumb object and into the
                // page title, and the title is then overwritten with the post title a few lines
                // below.
                Context["title"] = postBoardInfo["boardname"] = boardInfo["name"];
                postBoardInfo["issuetitle"] = postIssueInfo["title"];
                Context["boardInfo"] = postBoardInfo;

                Context["boardName"] = boardInfo["name"];
                Context["boardUrl"] = Context.ConvertUrl("~/Forum/ShowBoard.gspx?Id=" + boardInfo["id"].ToString());
                Context["threadName"] = Context["title"] = postIssueInfo["title"];

                // Writing needs a logged-in user and a forum that is not read-only; the field copy
                // is passed to DoQuery to decide ismine.
                Context["canWriteBBS"] = AppUtils.HasLogin && !AppUtils.ForumReadOnly;
                this.canWriteBBS = (bool)Context["canWriteBBS"];

                ThreadDataSourceQueryParams queryParams = new ThreadDataSourceQueryParams();
                // Replies are the issues whose replyissueid equals this root post id.
                queryParams.threadIssueId = DbHelper.ParseCuid(postIssueInfo["id"]);

                Context["list"] = new ThreadDataSource(queryParams);

                // The helper shares this method's DbHelper, so its queries run before the using
                // block disposes it.
                ShowThreadHelper helper = new ShowThreadHelper(dbHelper);
                IHashObject viewSource = helper.DoQuery(queryParams.threadIssueId, this.canWriteBBS);
                Context["viewSource"] = viewSource;

                Context["maintitle"] = viewSource["maintitle"];
                Context["ismine"] = viewSource["ismine"];
                Context["id"] = viewSource["id"];

                int count = helper.QueryCount(queryParams.threadIssueId);
                Context["count"] = count;


                Context["lineVisible"] = count > 0;

                // viewnum is raised only when Context.IsFullRequest is true; other requests to
                // this page leave it unchanged.
                if (Context.IsFullRequest)
                {
                    dbHelper.AddParameter("@id", postIssueInfo["id"]);
                    dbHelper.ExecuteNonQuerySQL("update issue set viewnum=viewnum+1 where id=@id");
                }
            }
        }

        public bool canWriteBBS = false;

        #region 计算会员等级

        /// <summary>
        /// Upper score bounds: the row index gives the level and the position in the row gives the
        /// sub-level, so the third row has four steps.
        /// </summary>
        private static int[][] scoreLevel = new int[][] { 
                                        new int[]{       10,    30,    60,   100,   150 },
                                        new int[]{      200,   300,   500,   750,  1000 },
                                        new int[]{     2000,  4000,  7000, 10000       }};

        /// <summary>
        /// Returns the first bound that the score does not pass. Score 45 stops at 60 in the first
        /// row, giving level 1 and sub-level 3. Bounds are checked in order, so they must rise
        /// along and between rows.
        /// </summary>
        private void GetScoreLevel(int score, out int level, out int inLevel)
        {
            for (int i = 0; i < scoreLevel.Length; i++)
            {
                for (int j = 0; j < scoreLevel[i].Length; j++)
                {
                    if (score <= scoreLevel[i][j])
                    {
                        level = i + 1;
                        inLevel = j + 1;
                        return;
                    }
                }
            }
            // Scores above every bound, such as 12000, give level 3 and sub-level 5, one past the
            // last row's four entries.
            level = scoreLevel.Length;
            inLevel = scoreLevel[scoreLevel.Length - 1].Length + 1;
        }

        /// <summary>
        /// The counter lives on the page instance and goes up once per rendered row; the first row
        /// rendered gets number 1.
        /// </summary>
        private int _floor = 1;
        private void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            IDictionary<string, object> r = e.RowData;
            // A photo counts only when it is a non-empty string; null or a non-string value gives
            // false.
            r["haveuserphoto"] = !string.IsNullOrEmpty(r["photo"] as string);
            if (_floor == 0) r["floor"] = "楼主";
            else r["floor"] = string.Format("第{0}楼", _floor);

            _floor++;

            // A row is the viewer's own only when writing is allowed and the row's userid equals
            // the login user id.
            r["ismine"] = (bool)Context["canWriteBBS"] && AppUtils.LoginUserId.Equals(r["userid"]);

            // The trimmed id list and the context are handed to ForumHelper; an empty result sets
            // haveattachmentfile to false.
            string attachmentFileIdList = r["attachmentidlist"].ToString().Trim();
            IHashObjectList attachmentFileList = ForumHelper.QueryAttachmentFiles(attachmentFileIdList, Context);
            r["haveattachmentfile"] = attachmentFileList.Count > 0;
            r["attachmentlist"] = attachmentFileList;


            // The score column must hold a boxed int; score 45 gives the image
            // ~/images/forum/levels/1_3.gif.
            int score = (int)r["score"];

            int level;
            int inLevel;
            GetScoreLevel(score, out level, out inLevel);
            r["levelphoto"] = Context.ConvertUrl(string.Format("~/images/forum/levels/{0}_{1}.gif", level, inLevel));
        }

        #endregion


        /// <summary>
        /// Deletes through IssueHelper in one transaction and returns its result; any exception
        /// rolls back and is rethrown to the caller.
        /// </summary>
        [WebMethod]
        public ulong DeleteIssue(ulong issueId)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.BeginTransaction();
                try
                {
                    ulong result = new IssueHelper(dbHelper).DeleteIssue(issueId);
                    dbHelper.CommitTransaction();

                    return result;

                }
                catch
                {
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }


    }

    /// <summary>
    /// Serializable like the data source that holds it, so the two can be serialized together.
    /// </summary>
    [Serializable]
    public class ThreadDataSourceQueryParams
    {
        public ulong threadIssueId;
    }

    [Serializable]
    public class ThreadDataSource : SqlPagerDataSource<ThreadDataSourceQueryParams>
    {

        public ThreadDataSource(ThreadDataSourceQueryParams queryParams)
            : base(AppUtils.ConnectionString)
        {
            this.queryParams = queryParams;
        }

        /// <summary>
        /// Lists the thread's non-deleted replies oldest first, with poster data; the left join
        /// keeps replies whose user row is missing, and their user columns come back null.
        /// </summary>
        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            dbHelper.AddParameter("@issueid", queryParams.threadIssueId);
            string selectClause = @"select a.id,b.photo,b.name username,b.id userid,b.issuecount,b.score,b.registerdatetime,a.adddatetime,a.title,a.content,a.attachmentidlist 
                from issue a left join user b on a.userid=b.id where a.replyissueid=@issueid and a.isdeleted=0 order by a.adddatetime";

            pagerParams.SelectClause = selectClause;
        }

    }


    /// <summary>
    /// Works on a DbHelper owned by the caller and never disposes it.
    /// </summary>
    public class ShowThreadHelper
    {
        private DbHelper dbHelper = null;
        public ShowThreadHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        /// <summary>
        /// Reads the root post and its poster, renaming columns with a "main" prefix for the
        /// template; a post that is deleted or absent yields no row.
        /// </summary>
        public IHashObject DoQuery(ulong threadIssueId, bool canWriteBBS)
        {
            dbHelper.AddParameter("@issueid", threadIssueId);
            string selectClause = @"select a.id,b.photo,a.replynum,a.viewnum,b.name mainusername,b.id userid,b.issuecount,b.score,b.registerdatetime,a.adddatetime mainadddatetime,a.title maintitle,a.content maincontent,a.attachmentidlist 
                from issue a left join user b on a.userid=b.id where a.id=@issueid  and a.isdeleted=0 order by a.adddatetime ";
            IHashObject viewSource = dbHelper.SelectFirstRow(selectClause);

            // Combines the counts as reply/view, so 4 replies and 120 views give "4/120".
            viewSource["replyandview"] = string.Format("{0}/{1}", viewSource["replynum"].ToString(), viewSource["viewnum"].ToString());


            viewSource["ismine"] = canWriteBBS && AppUtils.LoginUserId.Equals(viewSource["userid"]);
            return viewSource;
        }

        /// <summary>
        /// Counts the same reply rows that ThreadDataSource pages through, using the same join and
        /// where clause.
        /// </summary>
        public int QueryCount(ulong threadIssueId)
        {
            dbHelper.AddParameter("@issueid", threadIssueId);
            string selectClause = @"select count(*) 
                                from issue a left join user b on a.userid=b.id where a.replyissueid=@issueid and a.isdeleted=0 order by a.adddatetime";
            return Convert.ToInt32(dbHelper.ExecuteScalerSQL(selectClause));

        }
    }

}

/*
 * Prepares the editor page for writing a new forum issue, editing one, or replying to one, and
 * saves the result through three web methods. Initialize first puts shared values into Context:
 * the home and forum links, the board list from the parameterless ForumHelper.QueryBoardList, and
 * blank defaults. It then picks the mode from the Id, BoardId and Mode request values. Each
 * database step opens its own DbHelper and disposes it in finally. Each web method wraps one
 * IssueHelper call in a transaction that commits on success and, on any exception, rolls back and
 * rethrows.
 */
namespace MisaLio.Forum
{
	using System;
	using System.Collections.Generic;
	using System.Web;
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;
	using Carpa;
	using MisaLio.Other;
	using MisaLio.File;

	[NeedLogin]
	public class EditIssue : Carpa.Web.Script.Page
	{
		public override void Initialize()
		{
			base.Initialize();

            IHashObject ds = new HashObject();
            ds["mainurl"] = "~/Main.gspx";
            ds["forumurl"] = "~/Forum/BoardList.gspx";
            Context["dataSource"] = ds;

            DbHelper dbHelper = AppUtils.CreateDbHelper();
            try
            {
                IHashObjectList list = ForumHelper.QueryBoardList(dbHelper);
                Context["boards"] = list;

            }
            finally
            {
                if (dbHelper != null) dbHelper.Dispose();
            }

            
            // A missing or empty Id gives 0, which selects new-issue mode below; any other value
            // is parsed as the issue to edit or reply to.
            ulong issueId = string.IsNullOrEmpty(RequestParams["Id"]) ? 0 : DbHelper.ParseCuid(RequestParams["Id"]);

            // New and reply modes keep these defaults; only edit mode replaces the title, content
            // and attachments.
            Context["attachmentfiles"] = new HashObjectList();
            Context["title"] = "文章编辑";
            Context["issuetitle"] = "";
            Context["content"] = "";
            if (issueId == 0)
            {
                dbHelper = AppUtils.CreateDbHelper();
                try
                {
                    ulong boardId = DbHelper.ParseCuid(RequestParams["BoardId"]);
                    // With no BoardId the board selector is shown so the user can pick a board;
                    // with one, the board is fixed and must exist.
                    if (boardId == 0) Context["boardVisible"] = true;
                    else
                        Context["boardVisible"] = false;
                    if (boardId != 0)
                    {
                        IHashObject boardInfo = ForumHelper.QueryBoardInfo(dbHelper, DbHelper.ParseCuid(RequestParams["BoardId"]));
                        if (boardInfo == null) throw new Exception("找不到论坛板块！");
                    }
                }
                finally
                {
                    if (dbHelper != null) dbHelper.Dispose();
                }
                Context["postButtonText"] = "发表";
                Context["mode"] = "newissue";
            }
            else
            {
                Context["boardVisible"] = false;
                dbHelper = AppUtils.CreateDbHelper();
                try
                {
                    IHashObject issue = ForumHelper.QueryIssueInfo(dbHelper, issueId);
                    if (issue == null)
                    {
                        throw new Exception("找不到帖子！");
                    }
                    // Only Mode=edit loads the stored text and attachments. Any other Mode, or
                    // none, makes a reply: an issue titled X gives the reply title 回复:X with empty
                    // content.
                    if (RequestParams["Mode"] == "edit")
                    {
                        Context["postButtonText"] = "发表";
                        Context["issuetitle"] = issue["title"];
                        Context["content"] = issue["content"];
                        // Attachment ids come from the issue's comma-separated attachmentidlist,
                        // and the lookup reuses this open helper.
                        Context["attachmentfiles"] = ForumHelper.QueryAttachmentFiles(dbHelper, issue["attachmentidlist"] as string, Context);
                        Context["mode"] = "editissue";
                    }
                    else
                    {
                        Context["postButtonText"] = "回复";
                        Context["issuetitle"] = "回复:" + issue["title"];
                        Context["mode"] = "replyissue";
                    }

                }
                finally
                {
                    if (dbHelper != null) dbHelper.Dispose();
                }
            }
		}

        [WebMethod]
        public IDictionary<string, object> NewIssue(ulong boardId, IDictionary<string,object> data)
        {
            // The commit happens before the return, so the caller only receives the issue after it
            // is committed. A failure anywhere in IssueHelper rolls back and rethrows, and using
            // disposes the helper either way.
            using(DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.BeginTransaction();
                try
                {
                    IDictionary<string, object> issue = new IssueHelper(dbHelper).NewIssue(boardId, data);
                    dbHelper.CommitTransaction();
                    return issue;
                }
                catch
                {
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }

        [WebMethod]
        public void ModifyIssue(ulong issueId, IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.BeginTransaction();
                try
                {
                    new IssueHelper(dbHelper).EditIssue(issueId,data);
                    dbHelper.CommitTransaction();
                }
                catch
                {
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }

        [WebMethod]
        public void ReplyIssue(ulong issueId, IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.BeginTransaction();
                try
                {
                    new IssueHelper(dbHelper).ReplyIssue(issueId, data);
                    dbHelper.CommitTransaction();
                }
                catch
                {
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }

	}
}

/*
 * Static SQL query helpers for the forum cover boards, issues, recommended issues and attachment
 * files, each run on a DbHelper the caller passes in. Queries that take values add named
 * parameters to the helper before the select that references them. Issues with replyissueid 0
 * start a thread and the rest are replies, which the post-issue queries rely on. Attachment rows
 * gain a download URL and a summary string before they are returned.
 */
namespace MisaLio.Forum
{
	using System;
	using System.Collections.Generic;
	using Carpa.Web.Script;
	using System.Web;
	using Carpa;

	public class ForumHelper
	{
		public static string ForumName
		{
			get 
            {
                // Reads the forumName setting, giving GetConfig a fixed default string as its
                // fallback argument.
                return AppUtils.GetConfig(AppUtils.SystemConfig.forumName, "网上商务论坛");
            }
		}

        public static IHashObject QueryClassified(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@id", Id);
            return dbHelper.SelectFirstRow("select * from classified where id=@id");
        }

        public static IHashObjectList QueryRecentIssueList(DbHelper dbHelper, ulong limit)
        {
            // Returns the newest non-deleted issues first; the ulong limit is appended as its
            // decimal digits, so 10 gives "... limit 10".
            return dbHelper.Select("select * from issue where isdeleted=0 order by adddatetime desc limit " + limit);
        }

        public static IHashObjectList QueryCommendIssueList(DbHelper dbHelper, int limit)
        {
            // The filter on issue.isdeleted also drops recommendations with no matching issue,
            // because the left join leaves that column null and null=0 is not true.
            IHashObjectList list = dbHelper.Select ("select issuerecommend.*,issue.id as issueids from issuerecommend left join issue on issuerecommend.issueId=issue.id where issue.isdeleted=0  order by orderIndex  limit " + limit);
            foreach (HashObject obj in list)
            {
                obj["title"] = AppUtils.GetShortString(obj["title"].ToString(),16);
            }
            return list;
        }

        public static IHashObjectList QueryBoardList(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@classifiedid", Id);
            return dbHelper.Select(
                           @"select a.id,a.name,latestissueid,latestissuetitle,threadnumber,issuenumber 
                    from board a where a.classifiedid=@classifiedid order by sequencenum");
        }

        /// <summary>
        /// Returns only boards in classified 1 or 2, with id and name only; EditIssue uses this
        /// list for its board choice.
        /// </summary>
        public static IHashObjectList QueryBoardList(DbHelper dbHelper)
        {
            return dbHelper.Select(
                           @"select a.id,a.name
                    from board a where (a.classifiedid=1  or a.classifiedid=2) order by sequencenum");
        }

        public static IHashObject QueryBoardInfo(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@id", Id);
            return dbHelper.SelectFirstRow(
                           "select * from board where id=@id");
        }

        public static IHashObjectList QueryPostIssueList(DbHelper dbHelper, ulong boardId)
        {
            dbHelper.AddParameter("@boardid", boardId);
            return dbHelper.Select(
                           "select * from issue where replyissueid=0 and boardid=@boardid");
        }

        private static IHashObject QueryPostIssueInfo(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@id", Id);
            return dbHelper.SelectFirstRow(
                           "select * from issue where replyissueid=0 and id=@id");
        }

        public static IHashObjectList QueryAttachmentFiles(string fileIdList, ScriptContext Context)
        {
            return QueryAttachmentFiles(null, fileIdList,Context);
        }

        public static IHashObjectList QueryAttachmentFiles(DbHelper dbHelper,string fileIdList, ScriptContext Context)
        {
            // Null becomes an empty string, so null or empty input returns an empty list without
            // touching the database. For example, "12, 34" splits into "12" and " 34", and each id
            // is trimmed later.
            string fileIdString = (fileIdList ?? string.Empty).Trim();
            string[] fileIds = fileIdString.Split(new char[] { ',' });
            IHashObjectList files = new HashObjectList();
            if (!string.IsNullOrEmpty(fileIdList) && fileIds.Length > 0)
            {
                // With no helper given, one is created just for this query and disposed; a helper
                // passed in stays owned by the caller.
                if (dbHelper == null)
                {
                    using (dbHelper = AppUtils.CreateDbHelper())
                    {
                        files = SelectUserFiles(dbHelper, fileIds);
                    }
                }
                else
                    files = SelectUserFiles(dbHelper, fileIds);
                foreach (IHashObject f in files)
                {
                    // Each row gains a download URL built from its id and a text showing its
                    // upload time and download count.
                    f.Add("fileurl", Context.ConvertUrl(string.Format("~/File/GetFile.gspx?FileId={0}", f["id"])));
                    f.Add("fileinfomation", string.Format("上传：{0} 下载：{1}", f["uploaddatetime"], f["downloadnum"]));
                }
            }
            return files;
        }

        private static IHashObjectList SelectUserFiles(DbHelper dbHelper, string[] fileIds)
        {
            List<string> parameterNames = new List<string>();
            for (int i = 0; i < fileIds.Length; i++)
            {
                // Each id gets its own numbered parameter, so two ids give "id in
                // (@fileid0,@fileid1)" and the id text never goes into the SQL string.
                string parameterName = "@fileid" + i;
                dbHelper.AddParameter(parameterName, fileIds[i].Trim());
                parameterNames.Add(parameterName);
            }
            return dbHelper.Select(string.Format("select * from userfiles where id in ({0})", string.Join(",", parameterNames.ToArray())));
        }

        public static IHashObject QueryIssueInfo(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@id", Id);
            return dbHelper.SelectFirstRow(
                           "select * from issue where id=@id");
        }

        public static IHashObject QueryPostIssueInfoFromIssue(DbHelper dbHelper, ulong Id)
        {
            IHashObject issue = QueryIssueInfo(dbHelper, Id);
            if (issue == null)
            {
                return null;
            }
            // Resolves one level: a thread starter returns itself and a reply returns its parent,
            // so issue 57 with replyissueid 12 yields issue 12. Returns null if either row is
            // missing.
            ulong replyIssueId = DbHelper.ParseCuid(issue["replyissueid"]);
            IHashObject postIssue = replyIssueId == 0 ? issue : QueryIssueInfo(dbHelper, replyIssueId);
            if (postIssue == null)
            {
                return null;
            }
            return postIssue;
        }
	}
}

/*
 * Handles forum posting on a DbHelper the caller supplies: new threads, replies, edits and soft
 * deletes. Each write method first requires a logged-in user. It then updates the issue rows, the
 * board counters and the author's issuecount and score, so these totals stay in step with the
 * posts. None of these methods opens or commits a transaction; the caller decides whether the
 * several statements succeed or fail together. Errors are reported only by throwing an Exception
 * with a user-facing message.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Carpa.Web.Script;

namespace MisaLio.Forum
{
    public class IssueHelper
    {
        DbHelper dbHelper;

        public IssueHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        /// <summary>
        /// A LoginUserId of 0 means no user is logged in.
        /// </summary>
        void CheckLogined()
        {
            if (AppUtils.LoginUserId == 0) throw new Exception("请先登录，再发表文章。");
        }

        /// <summary>
        /// Only the author may edit or delete a post. A forum manager may skip this check for
        /// delete, but not for edit. The cast requires the row's userid to be stored as a ulong.
        /// </summary>
        void CheckIssuePermit(IHashObject issueInfo, IssueOperation op)
        {
            //管理员可以删除任何贴子，不用判断
            if (AppUtils.LoginUserIsForumManager && op == IssueOperation.delete) return;

            if ( (ulong)issueInfo["userid"] != AppUtils.LoginUserId)
            {
                throw new Exception("无权进行此操作！");
            }
        }

        /// <summary>
        /// 删除主题帖子/回复帖子，返回所属板块的Id
        /// </summary>
        public ulong DeleteIssue(ulong issueId)
        {
            // Rejects anonymous callers before any query runs.
            this.CheckLogined();

            //删除贴子
            IHashObject issue = ForumHelper.QueryIssueInfo(dbHelper, issueId);
            // A post that is missing or already soft-deleted is treated as not found, so the same
            // post can't be deleted twice.
            if (issue == null || Convert.ToBoolean(issue["isdeleted"])) throw new Exception("找不到帖子！");
            // The author check runs before anything is changed. A failure leaves every counter and
            // row as it was.
            CheckIssuePermit(issue, IssueOperation.delete);

            // Looks up the thread's root post. If postIssueId equals issueId, the post being
            // deleted is itself the thread root.
            IHashObject postIssue = ForumHelper.QueryPostIssueInfoFromIssue(dbHelper, issueId);
            if (postIssue == null) throw new Exception("找不到贴子！");
            ulong postIssueId = DbHelper.ParseCuid(postIssue["id"]);
            ulong postIssueUserId = DbHelper.ParseCuid(postIssue["userid"]);

            // This is the author of the post being deleted, who loses score in both branches
            // below.
            dbHelper.AddParameter("userid", issue["userid"]);
            //更新积分累计! 主题需要减掉两个积分，回复只需要减掉一个积分
            if (postIssueId == issueId)
            {
                // Deleting a thread root costs its author the configured thread score, 2 by
                // default. Each live reply then costs its own author the reply score, 1 by
                // default.
                dbHelper.AddParameter("@decscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.issueScore, 2));
                dbHelper.ExecuteNonQuerySQL("update user set issuecount=issuecount-1,score=score-@decscore where id=@userid");
                dbHelper.AddParameter("@postissueid", postIssueId);
                // This reads only replies that are not yet deleted, so replies deleted earlier are
                // not charged a second time.
                IHashObjectList list = dbHelper.Select("select userid from issue where replyissueid=@postissueid and isdeleted=0");
                foreach (IHashObject row in list)
                {
                    dbHelper.AddParameter("@decscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.replyScore, 1));
                    // Rebinds @userid for each reply author before that author's update runs.
                    dbHelper.AddParameter("@userid", row["userid"]);
                    dbHelper.ExecuteNonQuerySQL("update user set issuecount=issuecount-1,score=score-@decscore where id=@userid");
                }
            }
            else
            {
                // Deleting a reply costs its author the reply score, 1 by default.
                dbHelper.AddParameter("@decscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.replyScore, 1));
                dbHelper.ExecuteNonQuerySQL("update user set issuecount=issuecount-1,score=score-@decscore where id=@userid");

                dbHelper.AddParameter("@postIssueId", postIssueId);
                // The root's reply count drops by one, because that count is kept on the root
                // post.
                dbHelper.ExecuteNonQuerySQL("update issue set replynum=replynum-1 where id=@postIssueId");
            }

            //标记issue表中的帖子为已删除
            IHashObject hash = new HashObject();
            // This is a soft delete: the row stays in the table with isdeleted set to true.
            hash["id"] = issueId;
            hash["isdeleted"] = true;
            dbHelper.Update("issue", "id", hash);
            hash.Clear();
            // Marks every row whose replyissueid is the deleted post. For a thread root, that
            // covers the whole thread.
            hash.Add("replyissueid", issueId);
            hash.Add("isdeleted", true);
            //对于帖子，需要把它的子节点通通删除
            dbHelper.Update("issue", "replyissueid", hash);

            // The board id is read from the row loaded before the update, so the caller can go
            // back to that board.
            return (ulong)issue["boardid"];
        }

        /// <summary>
        /// 编辑主题帖子
        /// </summary>
        /// <param name="issueId">要更新的Issue的Id</param>
        public void EditIssue(ulong issueId, IDictionary<string, object> data)
        {
            this.CheckLogined();

            //更新issue
            DateTime now = DateTime.Now;
            // Edit targets the post itself, whether it is a root or a reply.
            IHashObject issueInfo = ForumHelper.QueryIssueInfo(dbHelper, issueId);
            if (issueInfo == null) throw new Exception("找不到帖子！");
            // Only the author may edit. Manager rights do not apply here.
            CheckIssuePermit(issueInfo, IssueOperation.edit);

            IHashObject hash = new HashObject();
            // Title, content and attachments are overwritten from data. A missing key makes the
            // dictionary indexer throw.
            hash["title"] = data["title"];
            hash["content"] = data["content"];
            hash["latestmodifydatetime"] = now;
            hash["attachmentidlist"] = data["attachmentfiles"];
            // Records the editor's client address on every edit.
            hash["userip"] = System.Web.HttpContext.Current.Request.UserHostAddress;
            hash["id"] = issueId;
            dbHelper.Update("issue", "id", hash);
        }

        /// <summary>
        /// 发表回复帖子
        /// </summary>
        /// <param name="issueId">要发表到的主题帖子的Id</param>
        public void ReplyIssue(ulong issueId, IDictionary<string, object> data)
        {
            this.CheckLogined();

            //获取主题帖子的信息
            IHashObject issueInfo = ForumHelper.QueryPostIssueInfoFromIssue(dbHelper, issueId);
            // issueId may be a root or a reply. The lookup returns the thread root in both cases.
            if (issueInfo == null) throw new Exception("找不到帖子！");

            // The reply's id is generated here, so it can be stored as the root's latest reply
            // below.
            ulong newIssueId = DbHelper.NewCuid();

            DateTime now = DateTime.Now;
            IHashObject hash = new HashObject();
            hash["title"] = data["title"];
            hash["content"] = data["content"];
            hash["userid"] = AppUtils.LoginUserId;
            hash["adddatetime"] = now;
            hash["attachmentidlist"] = data["attachmentfiles"];
            // The reply takes the root's board and points at the root's id. Replies therefore stay
            // one level deep, even when the user answers another reply.
            hash["boardid"] = issueInfo["boardid"];
            hash["replyissueid"] = issueInfo["id"];
            hash["userip"] = System.Web.HttpContext.Current.Request.UserHostAddress;
            hash["id"] = newIssueId;
            dbHelper.Insert("issue", hash);

            // The board's latest entry is set to issueId, the post that was answered, not the new
            // reply.
            dbHelper.AddParameter("@boardid", issueInfo["boardid"]);
            dbHelper.AddParameter("@issueid", issueId);
            dbHelper.AddParameter("@title", data["title"]);
            // A reply increases issuenumber but not threadnumber.
            dbHelper.ExecuteNonQuerySQL("update board set latestissueid=@issueid,latestissuetitle=@title," +
                "issuenumber=issuenumber+1 where id=@boardid");

            hash.Clear();
            hash.Add("latestreplieduserid", AppUtils.LoginUserId);
            hash.Add("id", issueInfo["id"]);
            hash.Add("latestrepliedissueid", newIssueId);
            hash.Add("latestreplieddatetime", now);
            // The new count comes from the root value that was read earlier. For example, replynum
            // 4 is written back as 5.
            hash.Add("replynum", (int)issueInfo["replynum"] + 1);
            dbHelper.Update("issue", "id", hash);
            //如果回复的是回帖，则要修改原帖的信息，不然原帖的信息就不会更新
            if (DbHelper.ParseCuid(issueInfo["id"]) != issueId)
            {
                // When the answered post is itself a reply, the same latest-reply fields,
                // including the root's incremented replynum, are copied onto that post too.
                hash["id"] = issueId;
                dbHelper.Update("issue", "id", hash);
            }

            //更新积分累计
            dbHelper.AddParameter("@id", AppUtils.LoginUserId);
            // The replier gains the configured reply score, 1 by default, and one more in
            // issuecount.
            dbHelper.AddParameter("@addscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.replyScore, 1));
            dbHelper.ExecuteNonQuerySQL("update user set issuecount=issuecount+1,score=score+@addscore where id=@id");
        }

        /// <summary>
        /// 发表主题帖子
        /// </summary>
        /// <param name="boardId">要发表到的板块的Id</param>
        /// <returns>返回值</returns>
        public IDictionary<string, object> NewIssue(ulong boardId, IDictionary<string, object> data)
        {
            this.CheckLogined();

            // The id is created before the insert, so it can be reused for the board update and
            // returned to the caller.
            ulong issueId = DbHelper.NewCuid();

            //创建Issue
            dbHelper.AddParameter("@boardid", boardId);
            // A missing "title", "content" or "attachmentfiles" key makes the dictionary indexer
            // throw before anything is written.
            dbHelper.AddParameter("@title", data["title"]);
            dbHelper.AddParameter("@content", data["content"]);
            dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
            dbHelper.AddParameter("@adddatetime", DateTime.Now);
            dbHelper.AddParameter("@attachmentidlist", data["attachmentfiles"]);
            dbHelper.AddParameter("@userip", System.Web.HttpContext.Current.Request.UserHostAddress);
            dbHelper.AddParameter("@id", issueId);
            // A new thread is inserted without replyissueid. The queries elsewhere treat 0 in that
            // column as a thread root.
            dbHelper.ExecuteNonQuerySQL(@"insert into `issue`(`id`,`boardid`,`title`,`content`,
                `userid`,`adddatetime`, `userip`, `attachmentidlist`) 
                values ( @id, @boardid, @title, @content, @userid, @adddatetime, @userip, @attachmentidlist)");

            //更新积分累计
            dbHelper.AddParameter("@addscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.issueScore, 2));
            // The author gains the configured thread score, 2 by default, and one more in
            // issuecount.
            dbHelper.AddParameter("@id", AppUtils.LoginUserId);
            dbHelper.ExecuteNonQuerySQL("update user set issuecount=issuecount+1,score=score+@addscore where id=@id");
           
            //更新版面主题数
            dbHelper.AddParameter("@boardid", boardId);
            dbHelper.AddParameter("@issueid", issueId);
            dbHelper.AddParameter("@title", data["title"]);
            // A new thread increases both issuenumber and threadnumber, and becomes the board's
            // latest entry.
            dbHelper.ExecuteNonQuerySQL("update board set issuenumber=issuenumber+1,threadnumber=threadnumber+1," +
                "latestissueid=@issueid,latestissuetitle=@title where id=@boardid");

            //返回用于AjaxPanel显示的数据
            dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
            // The caller's own dictionary is changed and returned with the new id added.
            data["id"] = issueId;
            return data;
        }
    }
}

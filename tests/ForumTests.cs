/*
 * Drives the forum pages of a running site through Site sessions and checks both the rendered HTML
 * and the database rows behind it. Threads and replies are created by posting to the EditIssue
 * page through NewThread and Reply. Site.Scalar and Site.Execute read or force database state, so
 * a test can set up cases such as a pinned thread or an attached reply. Several tests open a
 * second session to compare ownership flags, scores and permissions between the author and another
 * member. Each test registers its own member and takes titles from Site.NewName, which lets the
 * assertions pick out their own rows.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>The forum: boards, threads, search, posting, replying, editing, deleting and the panels.</summary>
    public class ForumTests
    {
        /// <summary>
        /// Board id used by most tests. ShowClassified?Id=2 is expected to link to it, and deleting
        /// a thread on it answers this id, so changing it means changing those expectations too.
        /// </summary>
        const int Board = 22;

        /// <summary>
        /// Posts a thread through the NewIssue method and returns the id from the answer
        /// dictionary. The content wraps the title in HTML tags so a test can check that it is
        /// stored as given and shown escaped. The call goes through Ok, so the session must be
        /// registered or logged in first; an anonymous NewIssue answers 302, which the posting test
        /// checks through Call instead.
        /// </summary>
        static ulong NewThread(Site site, string title, int board = Board, string attachments = "")
        {
            var issue = (Dictionary<string, object>)site.Ok("/Forum/EditIssue.gspx", "NewIssue", ("boardId", board),
                ("data", Site.Data(("title", title), ("content", "<p>内容 <b>" + title + "</b></p>"), ("attachmentfiles", attachments))));
            // Convert.ToUInt64 accepts whichever numeric type the decoded answer holds for the id.
            return Convert.ToUInt64(issue["id"]);
        }

        /// <summary>
        /// Replies to thread issueId under the given title. The content is always the same, so
        /// tests find a reply by its title or by its replyissueid.
        /// </summary>
        static void Reply(Site site, ulong issueId, string title)
        {
            site.Ok("/Forum/EditIssue.gspx", "ReplyIssue", ("issueId", issueId),
                ("data", Site.Data(("title", title), ("content", "回复内容"), ("attachmentfiles", ""))));
        }

        static int UserInt(string column, string name)
        {
            return Convert.ToInt32(Site.Scalar("select " + column + " from user where name=@n", ("n", name)));
        }

        /// <summary>
        /// Posts seven threads to board 21 and one to board 11, pins the first by setting istop
        /// directly, and has a second member reply to it. The board list shows board 21 after the
        /// issues_productdiscuss marker in exactly six rows even though seven threads were posted,
        /// with the pinned one first. The part before the marker holds the bulletins.
        /// </summary>
        [Fact]
        public void ForumIndexListsNewestThreadsOfBothClassifiedsPinnedFirst()
        {
            using (Site site = new Site())
            {
                string name = site.Register("poster");
                ulong pinned = NewThread(site, Site.NewName("置顶"), 21);
                for (int i = 0; i < 6; i++)
                    NewThread(site, Site.NewName("讨论"), 21);
                ulong bulletin = NewThread(site, Site.NewName("公告"), 11);
                Site.Execute("update issue set istop=1 where id=@id", ("id", pinned));
                using (Site replier = new Site())
                {
                    string replierName = replier.Register("replier");
                    Reply(replier, pinned, "re");
                    string page = site.Page("/Forum/BoardList.gspx");
                    // Everything from the marker onwards; the first row is cut from the first id
                    // cell to the next </tr>, and that slice must hold the pinned id.
                    string productDiscuss = page.Substring(page.IndexOf("issues_productdiscuss"));
                    Assert.Equal(6, Regex.Matches(productDiscuss, "<td class=\"id\">").Count);
                    Assert.Matches("<td class=\"id\">" + pinned + "</td>", productDiscuss.Substring(0, productDiscuss.IndexOf("</tr>", productDiscuss.IndexOf("<td class=\"id\">"))));
                    // Both the replier's name and the poster's name have to appear in the listing.
                    Assert.Contains(replierName, productDiscuss);
                    Assert.Contains(name, productDiscuss);
                    string bulletins = page.Substring(0, page.IndexOf("issues_productdiscuss"));
                    // Between one and three bulletin rows are accepted; the only exact requirement
                    // is that the new bulletin is among them.
                    Assert.InRange(Regex.Matches(bulletins, "<td class=\"id\">").Count, 1, 3);
                    Assert.Contains(bulletin.ToString(), bulletins);
                }
            }
        }

        /// <summary>
        /// Classified 2 must link to board 22 and to the new thread. A request with no Id and one
        /// with an unknown Id (99) each answer their own message, which is read from the raw
        /// response body. The board panel takes the board id through RunParams and echoes it in the
        /// boardId cell.
        /// </summary>
        [Fact]
        public void ClassifiedPageShowsItsBoardsWithLinksAndRefusesMissingOrUnknownIds()
        {
            using (Site site = new Site())
            {
                site.Register();
                ulong thread = NewThread(site, Site.NewName("最新"));
                string page = site.Page("/Forum/ShowClassified.gspx?Id=2");
                Assert.Contains("/Forum/ShowBoard.gspx?Id=" + Board, page);
                Assert.Contains("/Forum/ShowThread.gspx?Id=" + thread, page);
                Assert.Contains("没有指定类别！", site.Get("/Forum/ShowClassified.gspx").Content.ReadAsStringAsync().Result);
                Assert.Contains("找不到分类！", site.Get("/Forum/ShowClassified.gspx?Id=99").Content.ReadAsStringAsync().Result);
                string panel = site.Page("/Forum/BoardPanel.gspx?RunParams=" + Board);
                Assert.Contains("<td id=\"boardId\">" + Board + "</td>", panel);
                Assert.Contains("网站公告", panel);
                Assert.Contains("在线CRM", panel);
            }
        }

        /// <summary>
        /// Posts two threads whose titles share a NewName prefix and differ only in the tail, one
        /// with a percent sign and one without. A title search for the first must match exactly one
        /// row, so the % is taken as a literal character and not as a wildcard that would also
        /// match the second title. A fresh thread shows 0/0 in its reply and view cell.
        /// </summary>
        [Fact]
        public void BoardPagesItsThreadsAndSearchesTitleAuthorAndContent()
        {
            using (Site site = new Site())
            {
                string name = site.Register("searcher");
                string unique = Site.NewName("折扣");
                string title = unique + "满50%减";
                ulong thread = NewThread(site, title);
                NewThread(site, unique + "满50元减");
                string page = site.Page("/Forum/ShowBoard.gspx?Id=" + Board);
                Assert.Contains("/Forum/ShowThread.gspx?Id=" + thread, page);
                Assert.Contains("<td class=\"replyandview\">0/0</td>", page);
                // Uri.EscapeDataString turns the % into %25, so it reaches the server as the plain
                // character.
                string found = site.Page("/Forum/ShowBoard.gspx?Id=" + Board + "&SearchTitle=" + Uri.EscapeDataString(title));
                Assert.Single(Regex.Matches(found, "<td class=\"id\">"));
                Assert.Contains("<td id=\"isSearch\">true</td>", found);
                // Author and content filters given together must still find the thread.
                Assert.Contains(thread.ToString(), site.Page("/Forum/ShowBoard.gspx?Id=" + Board + "&SearchAuthor=" + name + "&searchContent=" + Uri.EscapeDataString(title)));
                Assert.Contains("找不到论坛版块！", site.Get("/Forum/ShowBoard.gspx?Id=99").Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Uploads a two-byte file and passes the upload's Value as the thread's attachment list,
        /// then adds two replies that must show as floors 1 and 2. The ismine flag is true for the
        /// author and false for a fresh anonymous session.
        /// </summary>
        [Fact]
        public void ThreadShowsPostAndRepliesInFloorsCountsViewsAndRedirectsWhenDeleted()
        {
            using (Site site = new Site())
            {
                string name = site.Register("author");
                var file = site.Upload("/File/SingleFileUploader.gspx", "SaveData", null, ("File", "readme.txt", new byte[] { 65, 66 }));
                ulong thread = NewThread(site, Site.NewName("楼层"), attachments: (string)file.Value);
                Reply(site, thread, "一楼");
                Reply(site, thread, "二楼");
                string page = site.Page("/Forum/ShowThread.gspx?Id=" + thread);
                Assert.Contains("第1楼", page);
                Assert.Contains("第2楼", page);
                Assert.Contains("<td id=\"ismine\">true</td>", page);
                Assert.Contains("/images/forum/levels/1_2.gif", page);
                string other = new Site().Page("/Forum/ShowThread.gspx?Id=" + thread);
                Assert.Contains("<td id=\"ismine\">false</td>", other);
                // viewnum is 2: one for the author's page and one for the anonymous page. The
                // replies posted before them don't add to it.
                Assert.Equal(2, Convert.ToInt32(Site.Scalar("select viewnum from issue where id=@id", ("id", thread))));

                // The second thread has no attachment of its own. The file id is written straight
                // onto its reply's attachmentidlist, so the GetFile link can only come from the
                // reply.
                ulong withFile = NewThread(site, Site.NewName("附件"), attachments: "");
                Reply(site, withFile, "附件回复");
                Site.Execute("update issue set attachmentidlist=@f where replyissueid=@id", ("f", file.Value), ("id", withFile));
                Assert.Contains("/File/GetFile.gspx?FileId=" + file.Value, site.Page("/Forum/ShowThread.gspx?Id=" + withFile));

                // DeleteIssue answers the thread's board id. After that the thread page answers
                // 302 Found with a Location that points to the board page.
                Assert.Equal((ulong)Board, Convert.ToUInt64(site.Ok("/Forum/ShowThread.gspx", "DeleteIssue", ("issueId", thread))));
                var response = site.Get("/Forum/ShowThread.gspx?Id=" + thread);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Forum/ShowBoard.gspx?Id=" + Board, response.Headers.Location.ToString());
            }
        }

        /// <summary>
        /// Before any login, NewIssue answers 302. After registering, a thread lifts the member's
        /// score from the starting 10 to 12 and issuecount to 1. It also bumps the board's
        /// threadnumber, which is read beforehand, and becomes the board's latestissueid. The HTML
        /// content is stored verbatim but shown escaped. A reply from a second member scores 11 and
        /// sets the thread's replynum and latestreplieduserid.
        /// </summary>
        [Fact]
        public void NewThreadWithHtmlAndReplyUpdateTheBoardTheThreadAndTheScores()
        {
            using (Site site = new Site())
            {
                Assert.Equal(302, site.Call("/Forum/EditIssue.gspx", "NewIssue", ("boardId", Board), ("data", Site.Data(("title", "t"), ("content", "c")))).Status);
                string name = site.Register("writer");
                Assert.Contains("<td id=\"mode\">newissue</td>", site.Page("/Forum/EditIssue.gspx?BoardId=" + Board));
                int threads = Convert.ToInt32(Site.Scalar("select threadnumber from board where id=@id", ("id", Board)));
                string title = Site.NewName("新帖");
                ulong thread = NewThread(site, title);
                Assert.Equal("<p>内容 <b>" + title + "</b></p>", Site.Scalar("select content from issue where id=@id", ("id", thread)));
                Assert.Contains("&lt;p&gt;内容 &lt;b&gt;" + title + "&lt;/b&gt;&lt;/p&gt;", site.Page("/Forum/ShowThread.gspx?Id=" + thread));
                Assert.Equal(12, UserInt("score", name));
                Assert.Equal(1, UserInt("issuecount", name));
                Assert.Equal(threads + 1, Convert.ToInt32(Site.Scalar("select threadnumber from board where id=@id", ("id", Board))));
                Assert.Equal(thread, Convert.ToUInt64(Site.Scalar("select latestissueid from board where id=@id", ("id", Board))));

                // The edit page with an Id and no Mode is the reply form; it prefills the title
                // with the reply prefix followed by the thread title.
                Assert.Contains("回复:" + title, site.Page("/Forum/EditIssue.gspx?Id=" + thread));
                using (Site replier = new Site())
                {
                    string replierName = replier.Register("replier");
                    Reply(replier, thread, "回复" + title);
                    Assert.Equal(11, UserInt("score", replierName));
                    Assert.Equal(1, Convert.ToInt32(Site.Scalar("select replynum from issue where id=@id", ("id", thread))));
                    Assert.Equal(Site.UserId(replierName), Convert.ToUInt64(Site.Scalar("select latestreplieduserid from issue where id=@id", ("id", thread))));
                    // The reply is its own issue row, linked to the thread through replyissueid.
                    Assert.Equal(thread, Convert.ToUInt64(Site.Scalar("select replyissueid from issue where title=@t", ("t", "回复" + title))));
                }
            }
        }

        /// <summary>
        /// With Mode=edit the page is in editissue mode and carries the attachment field.
        /// ModifyIssue from the author changes the stored title. The same call from another member
        /// answers 500 with the refusal message.
        /// </summary>
        [Fact]
        public void OnlyTheAuthorEditsAPost()
        {
            using (Site site = new Site())
            {
                site.Register("editor");
                ulong thread = NewThread(site, Site.NewName("原题"));
                string page = site.Page("/Forum/EditIssue.gspx?Id=" + thread + "&Mode=edit");
                Assert.Contains("<td id=\"mode\">editissue</td>", page);
                Assert.Contains("attachmentfiles", page);
                site.Ok("/Forum/EditIssue.gspx", "ModifyIssue", ("issueId", thread), ("data", Site.Data(("title", "新题"), ("content", "新内容"), ("attachmentfiles", ""))));
                Assert.Equal("新题", Site.Scalar("select title from issue where id=@id", ("id", thread)));
                using (Site other = new Site())
                {
                    other.Register();
                    Assert.Equal((500, (object)"无权进行此操作！"), other.Call("/Forum/EditIssue.gspx", "ModifyIssue", ("issueId", thread), ("data", Site.Data(("title", "x"), ("content", "x"), ("attachmentfiles", "")))));
                }
            }
        }

        /// <summary>
        /// Four sessions: author, replier, an unrelated member and a forum manager. The unrelated
        /// member is refused. The manager's deletion answers the board id and takes the author back
        /// from 12 to 10 and the replier from 11 to 10. After it, no row of the thread or its
        /// replies is left with isdeleted=0.
        /// </summary>
        [Fact]
        public void AuthorOrForumManagerDeletesAndTheScoresGoBack()
        {
            using (Site site = new Site())
            using (Site replier = new Site())
            using (Site other = new Site())
            using (Site manager = new Site())
            {
                string name = site.Register("deleter");
                string replierName = replier.Register("replier");
                ulong thread = NewThread(site, Site.NewName("删除"));
                Reply(replier, thread, "回复");
                other.Register();
                Assert.Equal((500, (object)"无权进行此操作！"), other.Call("/Forum/ShowThread.gspx", "DeleteIssue", ("issueId", thread)));
                manager.LoginAsManager(2);
                Assert.Equal((ulong)Board, Convert.ToUInt64(manager.Ok("/Forum/ShowThread.gspx", "DeleteIssue", ("issueId", thread))));
                Assert.Equal(10, UserInt("score", name));
                Assert.Equal(10, UserInt("score", replierName));
                Assert.Equal(0, Convert.ToInt32(Site.Scalar("select count(*) from issue where (id=@id or replyissueid=@id) and isdeleted=0", ("id", thread))));

                // A replier deleting their own reply brings the thread's replynum from 1 back to
                // 0.
                ulong second = NewThread(site, Site.NewName("回复删除"));
                Reply(replier, second, "回复");
                ulong reply = Convert.ToUInt64(Site.Scalar("select id from issue where replyissueid=@id", ("id", second)));
                replier.Ok("/Forum/ShowThread.gspx", "DeleteIssue", ("issueId", reply));
                Assert.Equal(0, Convert.ToInt32(Site.Scalar("select replynum from issue where id=@id", ("id", second))));
            }
        }

        /// <summary>
        /// Plants a recommendation and an update-log row by hand, both keyed with the new thread's
        /// id. Long titles are cut and end in "...". RecentIssues and UpdateLog keep 12 characters
        /// of these titles, while UpgradeScheme keeps 18 of its 20. RunParams "5 200" is sent with
        /// the space escaped as %20, and the second value comes back as the height.
        /// </summary>
        [Fact]
        public void ForumPanelsShowRecommendedThreadsUpdateLogsAndPlans()
        {
            using (Site site = new Site())
            {
                site.Register();
                ulong thread = NewThread(site, Site.NewName("推荐"));
                Site.Execute("insert into issuerecommend (id, issueid, title, orderindex) values (@id, @id, '一个很长很长很长很长很长很长的推荐帖子标题', 1)", ("id", thread));
                Site.Execute("insert into updatelog (id, productid, type, title, datetime) values (@id, 1, 2, '一个很长很长很长很长很长很长的升级计划标题', now())", ("id", thread));
                string recent = site.Page("/Forum/RecentIssues.gspx?RunParams=5%20200");
                Assert.Contains("/Forum/ShowThread.gspx?Id=" + thread, recent);
                Assert.Contains("<td id=\"height\">200</td>", recent);
                Assert.Contains("一个很长很长很长很长很长...", recent);
                string log = site.Page("/Forum/UpdateLog.gspx?RunParams=1");
                Assert.Contains("一个很长很长很长很长很长...", log);
                Assert.Contains("~/Other/UpgradeSchemeList.gspx?productid=1", log);
                Assert.Contains("一个很长很长很长很长很长很长的升级计...", site.Page("/Forum/UpgradeScheme.gspx"));
                // SearchIssue only has to open.
                site.Page("/Forum/SearchIssue.gspx");
            }
        }
    }
}

/*
 * Tests drive the site's content pages through Site sessions, usually a manager that logs in with
 * LoginAsManager and a member that registers, then post edits to page methods, fetch rendered
 * pages and look for fragments of their HTML. Some rows are written straight into tables with
 * Site.Execute and ids from Site.NewId. The helpers Logo, NewFeedback, NewInfoNews and
 * FirstTradeType create what a test needs before the step under test, and Logo's answer is passed
 * to NewFeedback as the customer logo. A member's call to an editing method is expected to answer
 * the pair (500, "只有管理员才能编辑!"). The tests share one database, so they mark their rows with
 * Site.NewName or a stamp and search for those strings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>Content kept by site managers: home page, customer feedback, customers, trade types, announcements, panels, RSS and tags.</summary>
    public class ContentTests
    {
        /// <summary>
        /// Uploads an 8x8 PNG built by FileTests.Png through the single-file uploader and returns
        /// the answer's Value as a string; FileTests shows that this value is the new userfiles id.
        /// </summary>
        static string Logo(Site site)
        {
            return (string)site.Upload("/File/SingleFileUploader.gspx", "SaveData", null, ("File", "logo.png", FileTests.Png(8, 8))).Value;
        }

        /// <summary>
        /// Creates a customer feedback as the calling session and returns its id. The content is
        /// 170 characters and the digest is "摘要" plus 60 characters, long enough that lists and the
        /// home page cut them. addtime is daysAgo days before now, so a larger daysAgo gives an
        /// older row and a negative one dates the row in the future.
        /// </summary>
        static ulong NewFeedback(Site manager, string logo, string title, int daysAgo = 0)
        {
            var feedback = (Dictionary<string, object>)manager.Ok("/Other/EditCustomerFeedback.gspx", "NewCustomerFeedback", ("data", Site.Data(
                ("title", title), ("content", new string('长', 170)), ("digest", "摘要" + new string('要', 60)), ("customername", "客户" + title),
                ("customerlogo", logo), ("customerlevel", 3), ("url", "http://example.com/" + title), ("productid", 5),
                ("addtime", DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd HH:mm:ss")))));
            // Convert.ToUInt64 accepts whatever numeric type the answer boxes the id as.
            return Convert.ToUInt64(feedback["id"]);
        }

        /// <summary>
        /// Requests a page that is expected to fail with status 500 and returns the body, so the
        /// caller can check the error text.
        /// </summary>
        static string Error(Site site, string path)
        {
            var response = site.Get(path);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void HomePageShowsAdsCountersLoginStateAndTheSevenNewestFeedbacks()
        {
            using (Site manager = new Site())
            {
                string name = manager.LoginAsManager();
                // Removes every feedback row, including ones made by other tests, so the home page
                // has fewer than seven and shows its error, and so that the seven made below are
                // the only rows it can pick.
                Site.Execute("delete from customerfeedbacks");
                Assert.Contains("请确保至少有七个客户用于显示控制！", Error(manager, "/Main.gspx"));
                string logo = Logo(manager);
                // The loop runs from 7 down to 1 with daysAgo equal to i, so "第7" is the oldest
                // row, seven days back, and "第1" is the newest, one day back; fb1 on the page
                // therefore holds "第1".
                for (int i = 7; i >= 1; i--)
                    NewFeedback(manager, logo, "第" + i + "新的客户见证标题很长很长很长很长很长很长", i);
                string page = manager.Page("/Main.gspx");
                Assert.Contains("<td id=\"pics\">images/ad1.gif|images/ad2.gif</td>", page);
                Assert.Contains("<td id=\"links\">Product/G3.gspx|Product/G5.gspx</td>", page);
                Assert.Contains("<td id=\"loginUserName\">" + name + "</td><", page);
                Assert.Contains("<td id=\"haveLogined\">true</td>", page);
                Assert.Contains("<td id=\"companycount_jxc\">" + Site.Scalar("select value from config where name='companycount_jxc'") + "</td>", page);
                // The title is 22 characters ("第1新的客户见证标题" is 10, then six "很长" make 12); the page
                // keeps the first 20 and adds "...".
                Assert.Contains("<td id=\"fb1title\">第1新的客户见证标题很长很长很长很长很长...</td>", page);
                Assert.Contains("<td id=\"fb7title\">第7新的客户见证标题很长很长很长很长很长...</td>", page);
                // The feedback was created with customerlevel 3, and the home page is expected to
                // render it as 54.
                Assert.Contains("<td id=\"fb1customerLevel\">54</td>", page);
                // The digest of 62 characters ("摘要" plus 60 "要") is cut to its first 50 ("摘要" plus
                // 48) followed by "...".
                Assert.Contains("<td id=\"fb1digest\">摘要" + new string('要', 48) + "...</td>", page);
                // The logo path follows the layout that FileTests checks for uploads: data, user
                // id, year, month, Picture, then the file.
                Assert.Matches("<td id=\"fb3customercimage\">~/data/\\d+/\\d+/\\d+/Picture/\\d+.png</td>", page);
            }
        }

        [Fact]
        public void CustomerFeedbackIsListedShownAndEditedByManagersOnly()
        {
            using (Site manager = new Site())
            using (Site member = new Site())
            {
                manager.LoginAsManager();
                member.Register();
                // The member's call is refused before any field is read, so a data object holding
                // only a title is enough.
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/EditCustomerFeedback.gspx", "NewCustomerFeedback", ("data", Site.Data(("title", "x")))));
                string title = Site.NewName("见证");
                ulong id = NewFeedback(manager, Logo(manager), title);
                string list = manager.Page("/Other/CustomerFeedback.gspx?PageIndex=1");
                Assert.Contains(title, list);
                Assert.Contains("/images/forum/nophoto.gif", list);
                // The 170-character content is shown in the list as its first 160 characters
                // followed by four dots.
                Assert.Contains(new string('长', 160) + "....", list);
                Assert.Contains(title, manager.Page("/Other/CustomerFeedbackDetail.gspx?Id=" + id));
                string edit = manager.Page("/Other/EditCustomerFeedback.gspx?Mode=Edit&Id=" + id);
                Assert.Contains("<td id=\"customerFeedback\"><dl><dt>id</dt><dd class=\"id\">" + id, edit);
                Assert.Contains("customers", edit);
                // Here the id is sent both as its own argument and inside data.
                manager.Ok("/Other/EditCustomerFeedback.gspx", "ModifyCustomerFeedback", ("id", id), ("data", Site.Data(("id", id), ("title", title + "改"), ("tradetype", "x"))));
                Assert.Contains(title + "改", manager.Page("/Other/CustomerFeedbackDetail.gspx?Id=" + id));
                // Deleting from the detail page is guarded the same way as creating.
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/CustomerFeedbackDetail.gspx", "DeleteCustomerFeedback", ("id", id)));
                manager.Ok("/Other/CustomerFeedbackDetail.gspx", "DeleteCustomerFeedback", ("id", id));
                Assert.DoesNotContain(title, manager.Page("/Other/Customerfb.gspx"));
                // Once deleted, the detail page fails with 500 and a not-found message instead of
                // rendering.
                Assert.Contains("找不到客户信息", Error(manager, "/Other/CustomerFeedbackDetail.gspx?Id=" + id));
                // The second feedback's title contains the first title, so the DoesNotContain
                // check below covers it after a delete made through the list page's own method.
                ulong second = NewFeedback(manager, Logo(manager), title + "二");
                manager.Ok("/Other/CustomerFeedback.gspx", "DeleteCustomerFeedback", ("id", second));
                Assert.DoesNotContain(title, manager.Page("/Other/CustomerFeedback.gspx"));
            }
        }

        /// <summary>
        /// Adds a trade type so at least one exists, then returns the id in the first tradeTypeId
        /// cell of the customer list. That id is whichever type the list shows first, not
        /// necessarily the type just added.
        /// </summary>
        static string FirstTradeType(Site manager)
        {
            manager.Ok("/Other/EditTradeType.gspx", "AddTradeType", ("data", Site.Data(("name", Site.NewName("行业")))));
            return Regex.Match(manager.Page("/Other/CustomerList.gspx"), "<td id=\"tradeTypeId\">(\\d+)</td>").Groups[1].Value;
        }

        [Fact]
        public void CustomersOfEachTradeTypeArePagedAddedEditedAndDeleted()
        {
            using (Site manager = new Site())
            using (Site member = new Site())
            {
                manager.LoginAsManager();
                member.Register();
                string tradeType = FirstTradeType(manager);
                string name = Site.NewName("客户");
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/EditCustomer.gspx", "AddCustomer", ("data", Site.Data(("name", name + "甲"), ("tradetypeid", tradeType)))));
                var first = (Dictionary<string, object>)manager.Ok("/Other/EditCustomer.gspx", "AddCustomer", ("data", Site.Data(("name", name + "甲"), ("tradetypeid", tradeType))));
                manager.Ok("/Other/EditCustomer.gspx", "AddCustomer", ("data", Site.Data(("name", name + "乙"), ("tradetypeid", tradeType))));
                string list = manager.Page("/Other/CustomerList.gspx");
                // Rows are expected to alternate their cell class between GridGrayCell and empty.
                Assert.Contains("<td class=\"GridCellClass\">GridGrayCell</td>", list);
                // The pattern accepts the empty class either before or after the second customer's
                // name, since the row order of the two customers is not fixed by the test.
                Assert.Matches(name + "乙</td>.*<td class=\"GridCellClass\"></td>|<td class=\"GridCellClass\"></td>.*" + name + "乙", list);
                Assert.Contains("<td class=\"color\">white</td>", list);
                var secondType = (Dictionary<string, object>)manager.Ok("/Other/EditTradeType.gspx", "AddTradeType", ("data", Site.Data(("name", Site.NewName("行业")))));
                manager.Ok("/Other/EditCustomer.gspx", "AddCustomer", ("data", Site.Data(("name", name + "丁"), ("tradetypeid", secondType["id"]))));
                // Passing tradetypeid limits the list to that type's customers, so the customer of
                // the first type must be absent.
                string secondList = manager.Page("/Other/CustomerList.gspx?tradetypeid=" + secondType["id"]);
                Assert.Contains(name + "丁", secondList);
                Assert.DoesNotContain(name + "乙", secondList);
                Assert.Contains(name + "甲", manager.Page("/Other/EditCustomer.gspx?Mode=Edit&Id=" + first["id"]));
                // Unlike ModifyCustomerFeedback, this call carries the id only inside data.
                manager.Ok("/Other/EditCustomer.gspx", "ModifyCustomer", ("data", Site.Data(("id", first["id"]), ("name", name + "丙"), ("tradetype", "x"))));
                Assert.Contains(name + "丙", manager.Page("/Other/CustomerList.gspx"));
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/CustomerList.gspx", "DeleteCustomer", ("id", first["id"])));
                manager.Ok("/Other/CustomerList.gspx", "DeleteCustomer", ("id", first["id"]));
                Assert.DoesNotContain(name + "丙", manager.Page("/Other/CustomerList.gspx"));
                string panel = manager.Page("/Other/CustomerListPanel.gspx");
                // Only a marker of the panel's markup is checked.
                Assert.Contains("list2", panel);
            }
        }

        [Fact]
        public void TradeTypesAreKeptByManagersOnly()
        {
            using (Site manager = new Site())
            using (Site member = new Site())
            {
                manager.LoginAsManager();
                member.Register();
                string name = Site.NewName("行业");
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/EditTradeType.gspx", "AddTradeType", ("data", Site.Data(("name", name)))));
                var type = (Dictionary<string, object>)manager.Ok("/Other/EditTradeType.gspx", "AddTradeType", ("data", Site.Data(("name", name))));
                Assert.Contains(name, manager.Page("/Other/EditTradeType.gspx?Mode=Edit&Id=" + type["id"]));
                manager.Ok("/Other/EditTradeType.gspx", "ModifyTradeType", ("data", Site.Data(("id", type["id"]), ("name", name + "改"))));
                Assert.Contains(name + "改", manager.Page("/Other/TradeTypeList.gspx"));
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/TradeTypeList.gspx", "DeleteTradeType", ("id", type["id"])));
                manager.Ok("/Other/TradeTypeList.gspx", "DeleteTradeType", ("id", type["id"]));
                Assert.DoesNotContain(name, manager.Page("/Other/TradeTypeList.gspx"));
                // After the delete, the edit page for the old id fails with 500 and "找不到记录！".
                Assert.Contains("找不到记录！", Error(manager, "/Other/EditTradeType.gspx?Mode=Edit&Id=" + type["id"]));
            }
        }

        /// <summary>
        /// Creates an announcement with fixed content and keywords; newest sets its isnewest flag.
        /// Returns the new id.
        /// </summary>
        static ulong NewInfoNews(Site manager, string title, bool newest = false)
        {
            var news = (Dictionary<string, object>)manager.Ok("/Other/EditInfoNews.gspx", "NewInfoNews", ("data", Site.Data(
                ("title", title), ("content", "公告内容"), ("keywords", "关键词"), ("isnewest", newest))));
            return Convert.ToUInt64(news["id"]);
        }

        [Fact]
        public void AnnouncementsAreListedNewestFirstShownAndEditedByManagersOnly()
        {
            using (Site manager = new Site())
            using (Site member = new Site())
            {
                manager.LoginAsManager();
                member.Register();
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/EditInfoNews.gspx", "NewInfoNews", ("data", Site.Data(("title", "x")))));
                string title = Site.NewName("公告");
                ulong older = NewInfoNews(manager, title + "旧");
                // Moves the first announcement's add time back one day, so the newest-first order
                // of the two rows does not depend on both being made within the same second.
                Site.Execute("update infonews set adddatetime=date_sub(now(), interval 1 day) where id=@id", ("id", older));
                ulong id = NewInfoNews(manager, title);
                string list = manager.Page("/Other/InfoNews.gspx");
                // The newer id must appear earlier in the list page than the older one.
                Assert.True(list.IndexOf(id.ToString()) < list.IndexOf(older.ToString()));
                string detail = manager.Page("/Other/InfoNewsDetail.gspx?Id=" + id);
                Assert.Contains("<td id=\"title\">" + title + "</td>", detail);
                Assert.Contains("<td id=\"keyWords\">关键词</td>", detail);
                // The detail page without an Id answers with a redirect (302 Found) rather than an
                // error.
                Assert.Equal(HttpStatusCode.Found, manager.Get("/Other/InfoNewsDetail.gspx").StatusCode);
                Assert.Contains(title, manager.Page("/Other/EditInfoNews.gspx?Mode=Edit&Id=" + id));
                manager.Ok("/Other/EditInfoNews.gspx", "ModifyInfoNews", ("data", Site.Data(("id", id), ("title", title + "改"))));
                Assert.Contains(title + "改", manager.Page("/Other/InfoNewsDetail.gspx?Id=" + id));
                Assert.Equal((500, (object)"只有管理员才能编辑!"), member.Call("/Other/InfoNews.gspx", "DeleteInfoNews", ("id", id)));
                manager.Ok("/Other/InfoNewsDetail.gspx", "DeleteInfoNews", ("id", id));
                // The older row is deleted through the list page's method, so both pages' delete
                // methods are used.
                manager.Ok("/Other/InfoNews.gspx", "DeleteInfoNews", ("id", older));
                Assert.DoesNotContain(title, manager.Page("/Other/InfoNews.gspx"));
                // A deleted id also redirects, unlike the feedback detail page, which fails with
                // 500.
                Assert.Equal(HttpStatusCode.Found, manager.Get("/Other/InfoNewsDetail.gspx?Id=" + id).StatusCode);
            }
        }

        [Fact]
        public void ListPanelsShowTheirRowsShortened()
        {
            using (Site manager = new Site())
            {
                manager.LoginAsManager();
                // A unique suffix appended to titles so this run's rows can be told apart from
                // other rows in the shared tables.
                string stamp = Site.NewName("");
                NewInfoNews(manager, "最新置顶公告标题超过十八个字的很长很长的标题" + stamp, true);
                string logo = Logo(manager);
                // daysAgo of -1 dates this feedback one day in the future, ahead of rows dated now
                // or earlier.
                NewFeedback(manager, logo, "面板见证标题很长很长很长" + stamp, -1);
                // These rows are written straight into their tables with fresh ids; type 1 and
                // type 2 give one company-news link and one media-report link.
                Site.Execute("insert into newslink (id, type, title, url, datetime) values (@a, 1, '公司动态标题超过十八个字的很长很长很长的标题', 'http://n/1', now()), (@b, 2, '媒体报道', 'http://n/2', now())", ("a", Site.NewId()), ("b", Site.NewId()));
                Site.Execute("insert into periodical (id, title, url, date) values (@a, '期刊标题超过十五个字的很长很长很长的', 'http://p/1', now())", ("a", Site.NewId()));
                Site.Execute("insert into customeraward (id, customername, awarddescription, datetime) values (@a, '获奖客户', '获奖说明超过二十个字的很长很长很长很长很长很长的', now())", ("a", Site.NewId()));
                // One partner picture URL is relative and the other absolute, to check both forms
                // in the partner panel.
                Site.Execute("insert into partnerlink (id, name, url, picurl, orderindex) values (@a, '伙伴', 'http://partner.example', 'images/partner.gif', 1), (@b, '伙伴二', 'https://partner.example', 'https://partner.example/logo.gif', 2)", ("a", Site.NewId()), ("b", Site.NewId()));

                string infoPanel = manager.Page("/Other/InfoNewsPanel.gspx");
                // The info panel keeps the first 15 characters of the title ("最新置顶公告标题超过十八个字的")
                // and adds "...", so the stamp never shows.
                Assert.Contains("最新置顶公告标题超过十八个字的...", infoPanel);
                // The add date is shown as month-day without leading zeros, for example 3-7.
                Assert.Contains("<td class=\"adddate\">" + DateTime.Now.Month + "-" + DateTime.Now.Day + "</td>", infoPanel);
                // With RunParams=3 these pages cut the same title to 11 characters; other pages
                // below give 11 characters at RunParams=3 too.
                Assert.Contains("最新置顶公告标题超过十...", manager.Page("/Other/CompanyNews.gspx?RunParams=3"));
                Assert.Contains("最新置顶公告标题超过十...", manager.Page("/Other/RecentInfoNews.gspx?RunParams=3"));
                // The company news panel keeps 15 characters ("公司动态标题超过十八个字的" is 13, plus "很长").
                Assert.Contains("公司动态标题超过十八个字的很长...", manager.Page("/Other/CompanyNewsPanel.gspx"));
                Assert.Contains("公司动态标题超过十八个...", manager.Page("/Other/RecentCompanyNews.gspx?RunParams=3"));
                // RunParams holds two values separated by an encoded space; the second, 120, comes
                // back as the height.
                string periodical = manager.Page("/Other/RecentPeriodical.gspx?RunParams=5%20120");
                // The periodical title is cut to 12 characters followed by "...".
                Assert.Contains("期刊标题超过十五个字的很...", periodical);
                Assert.Contains("<td id=\"url\">~/OtherPub/Periodical.htm</td>", periodical);
                Assert.Contains("<td id=\"height\">120</td>", periodical);
                Assert.Contains("面板见证标题很长很长很...", manager.Page("/Other/CustomerAppraisement.gspx?RunParams=3"));
                Assert.Contains("面板见证标题很长很长很...", manager.Page("/Other/CustomerFeedbackPanel.gspx?RunParams=3"));
                // RunParams=false is expected to give a background image style, and RunParams=true
                // an empty style.
                string recent = manager.Page("/Other/RecentCustomerFeedbacks.gspx?RunParams=false");
                Assert.Contains("background:url(../images/feedback_bg.gif);", recent);
                Assert.Matches("<td class=\"customerlogo\">data/\\d+/", recent);
                Assert.Contains("<td id=\"bgStyle\"></td>", manager.Page("/Other/RecentCustomerFeedbacks.gspx?RunParams=true"));
                string fb = manager.Page("/Other/Customerfb.gspx");
                Assert.Contains("<td class=\"pname\">G3网店版</td>", fb);
                Assert.Contains("媒体报道", fb);
                // The page is HTML-decoded before matching. The customer name is shown in red, and
                // the award description is cut to its first 20 characters ("获奖说明超过二十个字的" is 11,
                // then 9 more) followed by "...".
                Assert.Contains("<font style=\"color:red\">获奖客户</font>获奖说明超过二十个字的很长很长很长很长很...", System.Net.WebUtility.HtmlDecode(fb));
                string partners = System.Net.WebUtility.HtmlDecode(manager.Page("/Other/PartnerPanel.gspx"));
                // The relative picture URL is prefixed with the site address, while the absolute
                // https URL is kept as it is.
                Assert.Contains("<a href='http://partner.example' target='_blank'><img src='" + Site.Url + "/images/partner.gif'", partners);
                Assert.Contains("<img src='https://partner.example/logo.gif'", partners);
                Assert.Contains("~/Other/AboutContent.gspx", manager.Page("/Other/HonorRightBlock.gspx"));
                Assert.Contains("/Other/QuickStart.gspx?Pos=qstart4", manager.Page("/Other/NewbiePanel.gspx"));
            }
        }

        [Fact]
        public void PageFurnitureFollowsItsParametersAndSettings()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                // Sets the system notice only long enough to fetch the header and clears it on the
                // next line, so later pages and other tests don't show it; the assertions run on
                // the already fetched text.
                Site.Execute("update config set value='系统升级通知' where name='sysNewInform'");
                // RunParams is a semicolon-separated list of name=value pairs read by the header.
                string header = site.Page("/Other/MainHeader.gspx?RunParams=visible=false;lightindex=3;showsysinfo=true");
                Site.Execute("update config set value='' where name='sysNewInform'");
                Assert.Contains("<td id=\"visible\">false</td>", header);
                // lightindex=3 gives the third button its "_on" image while the others, such as
                // the second, keep "_off".
                Assert.Contains("<td id=\"path3\">" + Site.Url + "/Images/btnheader3_on.gif</td>", header);
                Assert.Contains("<td id=\"path2\">" + Site.Url + "/Images/btnheader2_off.gif</td>", header);
                // The notice is followed by an HTML-encoded "&nbsp;", hence the doubled encoding
                // in the expected text.
                Assert.Contains("<td id=\"value\">系统升级通知&amp;nbsp;", header);
                Assert.Contains("<td id=\"loginUserName\">" + name + "</td>", header);
                // After Logout the same session is shown as not logged in.
                site.Ok("/Other/MainHeader.gspx", "Logout");
                Assert.Contains("<td id=\"haveLogined\">false</td>", site.Page("/Other/MainHeader.gspx"));

                string footer = site.Page("/Other/MainFooter.gspx?RunParams=true");
                Assert.Contains("<td id=\"year\">" + DateTime.Now.Year + "</td>", footer);
                // RunParams=true gives a "_self" link target, while the id=1&x51=true query below
                // gives "_blank".
                Assert.Contains("<td id=\"TargetType\">_self</td>", footer);
                Assert.Contains("<td id=\"googleScript\"></td>", footer);
                Assert.Contains("<td id=\"TargetType\">_blank</td>", site.Page("/Other/MainFooter.gspx?id=1&x51=true"));

                Assert.Contains("<dd class=\"path1\">首页</dd>", site.Page("/Other/PagePath.gspx"));
                Assert.Contains("/images/notifyCustomerService.gif", site.Page("/Other/NotifyCustomerService.gspx?RunParams=1"));
                Assert.Contains("/images/crmlogout.gif", site.Page("/Other/OnlineService.gspx"));
                Assert.Contains("&lt;b&gt;在线咨询&lt;/b&gt;", site.Page("/Other/SiteMap.gspx"));
            }
        }

        [Fact]
        public void VideosAndUpdateLogsFollowTheProduct()
        {
            using (Site site = new Site())
            {
                // Product 1 is expected to list exactly 12 videos and product 9 none.
                Assert.Equal(12, Regex.Matches(site.Page("/Other/VideoTeach.gspx?RunParams=1"), "<td class=\"title\">").Count);
                Assert.Empty(Regex.Matches(site.Page("/Other/VideoTeach.gspx?RunParams=9"), "<td class=\"title\">"));
                string all = site.Page("/Other/VideoList.gspx?productid=0");
                Assert.Contains("<td class=\"typename\">G3网店版</td>", all);
                Assert.Contains("视频教程列表", all);
                Assert.Contains("在线CRM E5", site.Page("/Other/VideoList.gspx?productid=4"));
                string video = site.Page("/Other/VideoDetails.gspx?productid=5&file=3.flv&title=abc");
                // The pattern allows one or more slashes between the site address and "Video".
                Assert.Matches("<td id=\"downUrl\">" + Site.Url + "/+Video/G3Eshop/3.flv</td>", video);
                // An apostrophe in the file name comes out as "&#39;" and is then encoded again as
                // "&amp;#39;".
                Assert.Contains("/G3Eshop/it&amp;#39;s.flv&amp;vcastr_title=", site.Page("/Other/VideoDetails.gspx?productid=5&file=it's.flv&title=abc"));
                Assert.Contains("player.swf", video);

                ulong id = (ulong)Site.NewId();
                Site.Execute("insert into updatelog (id, productid, type, title, datetime) values (@id, 2, 1, '升级日志标题', now())", ("id", id));
                string log = site.Page("/Other/UpgradeSchemeList.gspx?productid=2");
                Assert.Contains("<td class=\"typename\">日志</td>", log);
                Assert.Contains("<dd class=\"path2\">在线进销存G5</dd>", log);
                Assert.Contains("<td id=\"title\">升级日志标题</td>", site.Page("/Other/UpgradeSchemeDetails.gspx?Id=" + id + "&productid=2"));
                // Without an Id the details page redirects, and the Location header must end with
                // the forum's update scheme page.
                Assert.EndsWith("/Forum/UpgradeScheme.gspx", site.Get("/Other/UpgradeSchemeDetails.gspx").Headers.Location.ToString());
            }
        }

        [Fact]
        public void InformationPagesOpen()
        {
            using (Site site = new Site())
            {
                Assert.Contains("/OtherPub/QuickStart.htm#qstart2", site.Page("/Other/QuickStart.gspx?Pos=qstart2"));
                Assert.Contains("<td id=\"aboutusPics\">images/aboutus1.gif</td>", site.Page("/Other/AboutUs.gspx"));
                Assert.Contains("<td id=\"Title\">媒体</td>", site.Page("/Tags/InsertMedia.gspx?Title=" + Uri.EscapeDataString("媒体")));
                // These pages are only requested through Site.Page; no content is checked.
                foreach (string page in new[] { "AboutCalmebex", "AboutContent", "AboutUs_BottomPanel", "AboutUs_RightPanel", "Accelerator", "AllProduct", "ContactInfo", "CustomerPanel",
                    "E3RightBlock", "E5RightBlock", "EShop0RightBlock", "G3EShopRightBlock", "G3RightBlock", "G5EShopRightBlock", "G5RightBlock", "MainRightBlock", "Honor",
                    "ProductAdvantage", "ProductIntroduce", "RalrarixIntroduce", "RegisterImagePanel", "SaaSAdvantage", "SecurityAnnounce", "TryImagePanel" })
                    site.Page("/Other/" + page + ".gspx");
                foreach (string page in new[] { "InsertImage", "InsertLink", "InsertSwf" })
                    site.Page("/Tags/" + page + ".gspx");
            }
        }

        [Fact]
        public void RssListsFeedbacksRecommendedThreadsAndUpdateLogs()
        {
            using (Site manager = new Site())
            {
                manager.LoginAsManager();
                ulong feedback = NewFeedback(manager, Logo(manager), Site.NewName("订阅见证"));
                // Dates the feedback one hour ahead of now, later than rows other tests create at
                // the current time; the update log below gets the same offset.
                Site.Execute("update customerfeedbacks set adddatetime=date_add(now(), interval 1 hour) where id=@id", ("id", feedback));
                ulong id = (ulong)Site.NewId();
                Site.Execute("insert into updatelog (id, productid, type, title, datetime) values (@id, 1, 2, 'G3计划', date_add(now(), interval 1 hour))", ("id", id));
                // Posts a forum thread on board 21 and keeps its id from the answer.
                var thread = ((Dictionary<string, object>)manager.Ok("/Forum/EditIssue.gspx", "NewIssue", ("boardId", 21), ("data", Site.Data(("title", "推荐帖"), ("content", "c"), ("attachmentfiles", "")))))["id"];
                // The recommendation row reuses the thread id both as its own id and as issueid.
                Site.Execute("insert into issuerecommend (id, issueid, title, orderindex) values (@id, @id, '推荐帖', -1)", ("id", thread));
                string rss = manager.Page("/RSS.gspx");
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", rss);
                Assert.Contains("<link>" + Site.Url + "/Other/CustomerFeedbackDetail.gspx?Id=" + feedback + "</link>", rss);
                // An update log of type 2 is titled in the feed with the prefix "[计划]" inside a
                // CDATA section.
                Assert.Contains("<title><![CDATA[[计划] G3计划]]></title>", rss);
                // The ampersand in the link is escaped as "&amp;" in the XML.
                Assert.Contains("/Other/UpgradeSchemeDetails.gspx?Id=" + id + "&amp;productid=1", rss);
                Assert.Contains("/Forum/ShowThread.gspx?Id=" + thread + "</link>", rss);
                Assert.Contains("<category>客户论坛</category>", rss);
            }
        }

        [Fact]
        public void TagsRenderAtTheirOwnUrlWithTheirProperties()
        {
            using (Site site = new Site())
            {
                string editor = site.Page("/Tags/HtmlEditor.gspx");
                Assert.Contains("title=\"插入图片\"", editor);
                // The editor is expected to render at 598 by 150 pixels when no size is given.
                Assert.Contains("style=\"width:598px;height:150px;\"", editor);
                Assert.Contains("设计</button>", editor);
                Assert.Contains("/skin/R1Panel/tl.gif", site.Page("/Tags/R1Panel.gspx?Caption=A&Width=300"));
                // HaveLine=true switches the corner image from tl.gif to tl1.gif.
                Assert.Contains("/skin/R1Panel/tl1.gif", site.Page("/Tags/R1Panel.gspx?Caption=A&Width=300&HaveLine=true"));
                string panel = site.Page("/Tags/R2Panel.gspx?Caption=" + Uri.EscapeDataString("新闻") + "&Width=300&Height=200&MoreUrl=~/Other/InfoNews.gspx");
                // For Width=300 and Height=200 the panel is expected to use 288 for its header
                // strip, 298 for its width and 166 for its body height, as the assertions below
                // check.
                Assert.Contains("/skin/R2Panel/tm.gif&quot;);background-repeat:repeat-x;width:288px;height:28px", panel);
                Assert.Contains("width:298px;", panel);
                Assert.Contains("height:166px;", panel);
                Assert.Contains(">新闻<", panel);
                Assert.Contains(Site.Url + "/Other/InfoNews.gspx", panel);
                Assert.Contains("/skin/R1Panel/tm1.gif", site.Page("/Tags/RPanel.gspx?Width=100"));
                Assert.Contains("/skin/R1Panel/tr1.gif", site.Page("/Tags/SurroundPanel.gspx?Width=100"));
            }
        }
    }
}

/*
 * Covers the product side: company registration with its per-product counters, the product login
 * panel and the names it remembers, the demo login, the mailed reset of a forgotten admin password
 * and the static product pages. RegisterCompany is the shared setup, posting a filled form with a
 * fresh verification code. The other product methods are called the same way with a data
 * dictionary. The reset test runs a one-message SMTP listener on loopback port 25 to catch the
 * reset mail and then follows the link inside it. Counters and reset requests are read or planted
 * in the database directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>Products: registering a company, logging in to a product, the demo, the forgotten admin password and the product pages.</summary>
    public class ProductTests
    {
        /// <summary>Registers a company for a product through the site; answers the site's answer.</summary>
        public static Dictionary<string, object> RegisterCompany(Site site, int productId, string companyName, string adminName = "admin", string password = "pw1", bool regAlipay = false, string email = null)
        {
            return (Dictionary<string, object>)site.Ok("/Product/Register.gspx", "RegisterProduct", ("data", Site.Data(
                ("verifycode", site.VerificationCode()), ("productid", productId), ("companyname", companyName), ("adminname", adminName),
                ("adminpassword", password), ("email", email ?? adminName + "@example.com"), ("contactor", "张三"), ("phone", "010-1234"), ("regalipay", regAlipay))));
        }

        /// <summary>
        /// Reads one counter from the config table as an int.
        /// </summary>
        static int Counter(string name)
        {
            return Convert.ToInt32(Site.Scalar("select value from config where name=@n", ("n", name)));
        }

        /// <summary>
        /// The register page echoes the product name and the RecommenderId it was given. Products 1
        /// and 2 share one counter and 5 and 7 another, and each registration must raise its
        /// counter by one.
        /// </summary>
        [Fact]
        public void RegisterCountsTheCompanyPerProductAndRefusesTakenNamesAndWrongCodes()
        {
            using (Site site = new Site())
            {
                string page = site.Page("/Product/Register.gspx?ProductId=2&RecommenderId=77");
                Assert.Contains("在线进销存G5", page);
                Assert.Contains("<td id=\"recommenderId\">77</td>", page);
                var counters = new[] { (1, "companycount_jxc"), (2, "companycount_jxc"), (3, "compnaycount_crm"), (5, "companycount_eshop"), (7, "companycount_eshop") };
                foreach (var (product, counter) in counters)
                {
                    int before = Counter(counter);
                    var answer = RegisterCompany(site, product, Site.NewName("公司"));
                    Assert.Equal("ok", answer["result"]);
                    Assert.Contains("CompanyName=", (string)answer["loginurl"]);
                    Assert.Equal(before + 1, Counter(counter));
                }
                // With regAlipay the answer reports the Alipay failure. The same name is then
                // refused as already registered, so the company is stored even though the Alipay
                // step failed. A wrong code answers 500.
                string name = Site.NewName("支付宝公司");
                Assert.Contains("支付宝注册失败", (string)RegisterCompany(site, 1, name, regAlipay: true)["message"]);
                var again = RegisterCompany(site, 1, name);
                Assert.Equal("error", again["result"]);
                Assert.Contains("已经注册", (string)again["message"]);
                Assert.Equal((500, (object)"验证码不正确"), site.Call("/Product/Register.gspx", "RegisterProduct", ("data", Site.Data(("verifycode", "x"), ("productid", 1)))));
            }
        }

        /// <summary>
        /// The boss company plus eleven companies user0 to user10 are registered under product 2.
        /// The login lambda picks the boss company for "boss" and otherwise the company named after
        /// the user.
        /// </summary>
        [Fact]
        public void ProductLoginChecksTheUserAndRemembersNames()
        {
            using (Site site = new Site())
            {
                string company = Site.NewName("登录公司");
                RegisterCompany(site, 2, company, "boss", "pw1");
                Func<string, string, bool, (int Status, object Value)> login = (user, password, remember) => site.Call("/Product/LoginPanel.gspx", "GetProductLoginUrl",
                    ("data", Site.Data(("verifycode", site.VerificationCode()), ("productid", 2), ("companyname", user == "boss" ? company : company + user), ("username", user), ("password", password), ("rememberme", remember))));
                for (int i = 0; i < 11; i++)
                    RegisterCompany(site, 2, company + "user" + i, "user" + i, "pw1");
                var ok = (Dictionary<string, object>)login("boss", "pw1", true).Value;
                Assert.StartsWith("http://localhost/products/g5/Login.gspx?CompanyName=", (string)ok["url"]);
                Assert.Contains("在线进销存G5", (string)ok["msg"]);
                Assert.Equal((500, (object)"密码不正确！"), login("boss", "bad", false));
                // Logging in as user0 to user10 and then user3 again leaves ten names in the
                // cookie, newest first. boss and user0 drop off the twelve-name list, and user3
                // moves to the front instead of appearing twice.
                for (int i = 0; i < 11; i++)
                    login("user" + i, "pw1", false);
                login("user3", "pw1", false);
                string names = WebUtility.UrlDecode(site.Cookie("MisaLioLoginName").Substring("NameList=".Length));
                Assert.Equal("user3|user10|user9|user8|user7|user6|user5|user4|user2|user1", names);
                // The panel shows the company and boss in the username field, from the remembered
                // login, while user10 appears in the name list.
                string page = site.Page("/Product/LoginPanel.gspx");
                Assert.Contains(company, page);
                Assert.Contains("<dd class=\"username\">boss</dd>", page);
                Assert.Contains("<td class=\"name\">user10</td>", page);
            }
        }

        /// <summary>
        /// Before a demo company exists for product 3, the demo answers its not-ready message. Once
        /// one is registered with an empty password, the demo answers a crme3 login URL. The demo
        /// page shows product 3 without a ProductId and 5 when asked for 5.
        /// </summary>
        [Fact]
        public void DemoLogsInAsTheDemoCompanyOnceItIsRegistered()
        {
            using (Site site = new Site())
            {
                Func<(int, object)> demo = () => site.Call("/Product/Demo.gspx", "GetProductLoginUrl", ("data", Site.Data(("verifycode", site.VerificationCode()), ("productid", 3))));
                Assert.Equal((500, (object)"演示账套功能还没有实现，请稍晚些时候再试！"), demo());
                RegisterCompany(site, 3, "演示公司", "演示用户", "");
                Assert.StartsWith("http://localhost/products/crme3/Login.gspx?", (string)demo().Item2);
                Assert.Contains("<dd class=\"productid\">3</dd>", site.Page("/Product/Demo.gspx"));
                Assert.Contains("<dd class=\"productid\">5</dd>", site.Page("/Product/Demo.gspx?ProductId=5"));
            }
        }

        /// <summary>A one-message SMTP server on 127.0.0.1:25; answers the message's text.</summary>
        static Task<string> ReceiveOneMail(TcpListener listener)
        {
            // Runs on a worker task so the test thread can make the call that sends the mail. It
            // accepts exactly one connection.
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    StringBuilder message = new StringBuilder();
                    writer.WriteLine("220 localhost test");
                    // Every command other than DATA and QUIT gets 250, which is enough to take the
                    // sender's greeting, sender and recipients.
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        if (line.StartsWith("DATA"))
                        {
                            writer.WriteLine("354 go on");
                            // Collects the data lines, joined with \n, up to the lone "." that
                            // ends the message.
                            for (string data; (data = reader.ReadLine()) != ".";)
                                message.Append(data).Append('\n');
                            writer.WriteLine("250 ok");
                        }
                        else if (line.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                            writer.WriteLine("250 ok");
                    }
                    string text = message.ToString();
                    // The body starts after the first blank line, which ends the headers. If
                    // "base64" appears anywhere, the body is decoded as UTF-8 text; otherwise the
                    // whole message text is returned.
                    string body = text.Substring(text.IndexOf("\n\n") + 2).Replace("\n", "");
                    return text.Contains("base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(body)) : text;
                }
            });
        }

        /// <summary>
        /// An unknown admin name answers a message naming the mismatch, and an unknown company
        /// answers 500. A company whose admin email isn't an address gets the email error. The real
        /// request is then sent while the listener waits, and a second request within the hour is
        /// refused.
        /// </summary>
        [Fact]
        public void ForgottenAdminPasswordIsResetThroughTheMailedLink()
        {
            using (Site site = new Site())
            {
                string company = Site.NewName("忘记公司");
                RegisterCompany(site, 1, company, "boss", "old1");
                Func<string, string, (int Status, object Value)> send = (companyName, admin) => site.Call("/Product/ForgetPassword.gspx", "SendEmail",
                    ("data", Site.Data(("verifycode", site.VerificationCode()), ("productid", 1), ("companyname", companyName), ("adminname", admin))));
                Assert.Contains("不是公司", (string)send(company, "nobody").Value);
                Assert.Equal(500, send("没有的公司", "boss").Status);
                RegisterCompany(site, 1, company + "乙", "boss", "old1", email: "not-an-address");
                Assert.Equal((500, (object)"管理员邮箱地址错误！"), send(company + "乙", "boss"));

                // The listener is started before the request so that the site's connection finds
                // it; the finally block stops it even when an assertion fails.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
                listener.Start();
                string mail;
                try
                {
                    Task<string> received = ReceiveOneMail(listener);
                    Assert.Equal((200, (object)"boss@example.com"), send(company, "boss"));
                    mail = received.Result;
                }
                finally
                {
                    listener.Stop();
                }
                Assert.Equal((500, (object)"不能在1小时之内重复发送邮件！"), send(company, "boss"));

                // The link's href gives the page to open, its ApplyId and its Sign. Appending "0"
                // to the query changes it enough for the page to report the URL as altered.
                string link = Regex.Match(mail, "href='([^']+)'").Groups[1].Value;
                string applyId = Regex.Match(link, "ApplyId=(\\d+)").Groups[1].Value;
                string page = site.Page(new Uri(link).PathAndQuery);
                Assert.Contains(company, page);
                Assert.Contains("系统提供的URL已被修改，操作非法!", site.Get(new Uri(link).PathAndQuery + "0").Content.ReadAsStringAsync().Result);

                // The same data without the sign is refused with the altered-URL message. With the
                // Sign from the link, the password changes, the request row is removed and the new
                // password logs in.
                Assert.Equal((500, (object)"系统提供的URL已被修改，操作非法!"), site.Call("/Product/NewPassword.gspx", "ModifyPassword", ("data", Site.Data(("verifycode", site.VerificationCode()),
                    ("applyid", applyId), ("productid", 1), ("companyname", company), ("password", "new1")))));
                site.Ok("/Product/NewPassword.gspx", "ModifyPassword", ("data", Site.Data(("verifycode", site.VerificationCode()),
                    ("applyid", applyId), ("sign", Regex.Match(link, "Sign=(\\w+)").Groups[1].Value), ("productid", 1), ("companyname", company), ("password", "new1"))));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from forgetpassword where applyid=@id", ("id", applyId))));
                site.Ok("/Product/LoginPanel.gspx", "GetProductLoginUrl", ("data", Site.Data(("verifycode", site.VerificationCode()),
                    ("productid", 1), ("companyname", company), ("username", "boss"), ("password", "new1"))));

                // Plants a request with the same applyid and an applytime four days back; the
                // unchanged link now reports the letter as expired.
                Site.Execute("insert into forgetpassword (applyid, productid, companyname, applytime) values (@id, 1, @c, date_sub(now(), interval 4 day))", ("id", applyId), ("c", company));
                Assert.Contains("对不起，密码信已经超期", site.Get(new Uri(link).PathAndQuery).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>
        /// Each listed product page must contain a count term in its page path block; G3EShop0 only
        /// has to open.
        /// </summary>
        [Fact]
        public void ProductPagesShowTheirPagePath()
        {
            using (Site site = new Site())
            {
                foreach (string page in new[] { "G3", "G5", "CrmE3", "CrmE5", "G3EShop", "G3EShop0old", "G3EShopSuggest", "G5EShop", "AliPays", "AlipayAgreement", "DeclarePage", "ServiceAgreement" })
                    Assert.Contains("<dt>count</dt>", site.Page("/Product/" + page + ".gspx"));
                site.Page("/Product/G3EShop0.gspx");
            }
        }
    }
}

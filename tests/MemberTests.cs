/*
 * Exercises membership through Site sessions: registration, login and the cookie lifetimes it
 * sets, cookie-based re-login, logout, password change, referral links, the old forum entry and
 * the CheckUser web service. Each Site carries its own cookies, so most tests register in one
 * session and then use the same name from fresh ones. VisitorWithCookieOf copies a single named
 * cookie into a new session to test that cookie alone. Values are read back with Site.Scalar, and
 * Site.Execute is used where time must seem to have passed. Server messages are compared as
 * literal strings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Carpa.Common;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>Members: register, log in, stay logged in, log out, passwords, referral links and the member services.</summary>
    public class MemberTests
    {
        /// <summary>
        /// Register stores the MemberHelper.MD5 hash of the password and starts the member at score
        /// 10 and logged in, with the login cookie set. The reused data dictionary then has both a
        /// taken name and, after the change, a wrong code. Because the wrong code yields the code
        /// message, the code is checked before the name.
        /// </summary>
        [Fact]
        public void RegisterMakesALoggedInMemberAndRefusesTakenNamesAndWrongCodes()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                Assert.Equal(MisaLio.Member.MemberHelper.MD5("secret1"), Site.Scalar("select password from user where name=@n", ("n", name)));
                Assert.Equal(10, Convert.ToInt32(Site.Scalar("select score from user where name=@n", ("n", name))));
                Assert.Contains(name, site.Page("/Member/MemberCenter.gspx"));
                Assert.NotNull(site.Cookie("RalrarixForumLogin"));

                var data = Site.Data(("verificationCode", site.VerificationCode()), ("username", name), ("password", "x"), ("email", ""), ("phone", ""));
                Assert.Equal((500, (object)"该用户已经注册了！"), site.Call("/Member/Register.gspx", "RegisterMember", ("data", data)));
                data["verificationCode"] = "wrong";
                Assert.Equal((500, (object)"验证码不正确"), site.Call("/Member/Register.gspx", "RegisterMember", ("data", data)));
            }
        }

        /// <summary>
        /// Logs in once per expiry type, each in its own session, and accepts a cookie expiry from
        /// five minutes under to three days over the expected span. A plain login afterwards sets a
        /// session cookie, and Login.gspx then redirects. loginnum ends at 7: five typed logins,
        /// one plain login and one for registration.
        /// </summary>
        [Fact]
        public void LoginSetsTheCookieExpiryByTypeCountsLoginsAndScoresANewDay()
        {
            string name;
            using (Site site = new Site())
                name = site.Register();
            var expiries = new Dictionary<string, TimeSpan> { { "OneHour", TimeSpan.FromHours(1) }, { "OneDay", TimeSpan.FromDays(1) }, { "rememberMe", TimeSpan.FromDays(5) }, { "OneMonth", TimeSpan.FromDays(28) }, { "ForEver", TimeSpan.FromDays(3650) } };
            foreach (var expiry in expiries)
            {
                using (Site site = new Site())
                {
                    site.Login(name, expireType: expiry.Key);
                    Cookie cookie = site.Cookies.GetCookies(new Uri(Site.Url))["RalrarixForumLogin"];
                    Assert.InRange(cookie.Expires - DateTime.Now, expiry.Value - TimeSpan.FromMinutes(5), expiry.Value + TimeSpan.FromDays(3));
                }
            }
            using (Site site = new Site())
            {
                site.Login(name);
                // A cookie without an expiry is a session cookie, whose Expires reads as
                // DateTime.MinValue.
                Assert.Equal(DateTime.MinValue, site.Cookies.GetCookies(new Uri(Site.Url))["RalrarixForumLogin"].Expires);
                Assert.Equal(HttpStatusCode.Found, site.Get("/Login.gspx").StatusCode);
            }
            Assert.Equal(7, Convert.ToInt32(Site.Scalar("select loginnum from user where name=@n", ("n", name))));
            Assert.Equal("127.0.0.1", Site.Scalar("select userlastip from user where name=@n", ("n", name)));

            // Moving the last login back one day makes the next login the first of a new day,
            // which lifts the score from 10 to 11.
            Site.Execute("update user set latestlogindatetime=date_sub(now(), interval 1 day) where name=@n", ("n", name));
            using (Site site = new Site())
            {
                site.Login(name);
                Assert.Equal(11, Convert.ToInt32(Site.Scalar("select score from user where name=@n", ("n", name))));
                Assert.Equal((500, (object)"密码不正确！"), site.Call("/Login.gspx", "UserLogin", ("userName", name), ("password", "bad"), ("verificationCode", site.VerificationCode()), ("expireType", "OneDay")));
            }
        }

        /// <summary>
        /// Copies the value of one cookie from site into a new session for the site's URL; the
        /// caller disposes the returned Site.
        /// </summary>
        static Site VisitorWithCookieOf(Site site, string cookieName)
        {
            Site other = new Site();
            other.Cookies.Add(new Uri(Site.Url), new Cookie(cookieName, site.Cookie(cookieName)));
            return other;
        }

        /// <summary>
        /// A fresh session holding only the login cookie is recognised as logged in after opening a
        /// board page. A second fresh session reaches ModifyPassword directly with 200 and not a
        /// redirect, so the protected page itself honours the cookie.
        /// </summary>
        [Fact]
        public void TheLoginCookieLogsTheMemberInAgainOnANewSession()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                site.Login(name, expireType: "OneDay");
                using (Site later = VisitorWithCookieOf(site, "RalrarixForumLogin"))
                {
                    later.Page("/Forum/ShowBoard.gspx?Id=21");
                    Assert.Contains("<td id=\"haveLogined\">true</td>", later.Page("/Member/MemberHeader.gspx"));
                }
                using (Site later = VisitorWithCookieOf(site, "RalrarixForumLogin"))
                {
                    Assert.Equal(HttpStatusCode.OK, later.Get("/Member/ModifyPassword.gspx").StatusCode);
                    Assert.Contains(name, later.Page("/Member/MemberCenter.gspx"));
                }
            }
        }

        /// <summary>
        /// Logs out from each of three pages that offer Logout. The online count drops by exactly
        /// one, the header shows not logged in, and the login cookie no longer restores the login,
        /// since ModifyPassword still redirects after a board page visit. Only the rememberMe login
        /// on Main.gspx leaves the name filled in on the login page.
        /// </summary>
        [Fact]
        public void LogoutEndsTheSessionAndTheCookieLoginButKeepsARememberedName()
        {
            foreach (string page in new[] { "/Main.gspx", "/Member/MemberHeader.gspx", "/Other/MainHeader.gspx" })
            {
                using (Site site = new Site())
                {
                    string name = site.Register();
                    site.Login(name, expireType: page == "/Main.gspx" ? "rememberMe" : "OneDay");
                    int online = OnlineCount();
                    site.Ok(page, "Logout");
                    Assert.Equal(online - 1, OnlineCount());
                    Assert.Contains("<td id=\"haveLogined\">false</td>", site.Page("/Member/MemberHeader.gspx"));
                    site.Page("/Forum/ShowBoard.gspx?Id=21");
                    Assert.Equal(HttpStatusCode.Found, site.Get("/Member/ModifyPassword.gspx").StatusCode);
                    if (page == "/Main.gspx")
                        Assert.Contains("<td id=\"username\">" + name + "</td>", site.Page("/Login.gspx"));
                }
            }
        }

        /// <summary>
        /// Reads the server status and takes the online number. Splitting on the space and the
        /// full-width comma, a status of "在线 3，最高 9" gives ["在线", "3", "最高", "9"], and element 1 is
        /// 3. The pattern check makes a changed format fail here instead of parsing the wrong
        /// field.
        /// </summary>
        static int OnlineCount()
        {
            using (Site site = new Site())
            {
                string status = (string)site.Ok("/MisaLio.AdminService.ajax", "GetServerStatus");
                Assert.Matches("^在线 \\d+，最高 \\d+$", status);
                return int.Parse(status.Split(' ', '，')[1]);
            }
        }

        [Fact]
        public void ChangePasswordNeedsTheOldPasswordAndALogin()
        {
            using (Site site = new Site())
            {
                // Without a login the call answers 302. A wrong old password gives its message,
                // and after the change a fresh session logs in with the new password.
                Assert.Equal(302, site.Call("/Member/ModifyPassword.gspx", "ChangePassword", ("newPassword", "n"), ("oldPassword", "o")).Status);
                string name = site.Register();
                Assert.Equal((500, (object)"密码不正确"), site.Call("/Member/ModifyPassword.gspx", "ChangePassword", ("newPassword", "new1"), ("oldPassword", "bad")));
                site.Ok("/Member/ModifyPassword.gspx", "ChangePassword", ("newPassword", "new1"), ("oldPassword", "secret1"));
                using (Site other = new Site())
                    other.Login(name, "new1");
            }
        }

        /// <summary>
        /// The referral parameter is StringUtils.Encrypt of "RecommenderId=" and the member id; the
        /// member centre, header and gift pages must contain the same encrypted text. A visitor
        /// following it is redirected to Main.gspx and gets a recommender cookie "Id=" plus the id.
        /// </summary>
        [Fact]
        public void ReferralLinksCarryTheMemberAndTheLandingPageKeepsRealRecommendersOnly()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                string p = StringUtils.Encrypt("RecommenderId=" + Site.UserId(name));
                Assert.Contains("Main.gspx?P=" + p, site.Page("/Member/MemberCenter.gspx"));
                Assert.Contains("Main.gspx?P=" + p, site.Page("/Member/MemberHeader.gspx"));
                string gift = site.Page("/Other/RecommendGift.gspx");
                Assert.Contains("Main.gspx?P=" + p, gift);
                Assert.Contains("RecommenderList", gift);

                using (Site visitor = new Site())
                {
                    var response = visitor.Get("/Main.gspx?P=" + p);
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.EndsWith("/Main.gspx", response.Headers.Location.ToString());
                    Assert.Equal("Id=" + Site.UserId(name), visitor.Cookie("MisaLioRecommender"));

                    // An unknown recommender id leaves the earlier cookie unchanged, while a
                    // parameter with a different key is answered with the invalid-parameter
                    // message.
                    visitor.Get("/Main.gspx?P=" + StringUtils.Encrypt("RecommenderId=12345"));
                    Assert.Equal("Id=" + Site.UserId(name), visitor.Cookie("MisaLioRecommender"));
                    HttpResponseMessage bad = visitor.Get("/Main.gspx?P=" + StringUtils.Encrypt("UserId=1"));
                    Assert.Contains("传入的url参数无效！", bad.Content.ReadAsStringAsync().Result);
                }
            }
        }

        /// <summary>
        /// The old entry decrypts UserName and Password from P, logs the session in and redirects
        /// to the current board list. Without P it lists the boards itself.
        /// </summary>
        [Fact]
        public void OldForumEntryLogsInFromItsParameterOrListsTheBoards()
        {
            string name;
            using (Site site = new Site())
                name = site.Register();
            using (Site site = new Site())
            {
                var response = site.Get("/Forum/BoardList_old.gspx?P=" + StringUtils.Encrypt("UserName=" + name + "&Password=secret1"));
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Forum/BoardList.gspx", response.Headers.Location.ToString());
                Assert.Contains(name, site.Page("/Member/MemberCenter.gspx"));
                string list = site.Page("/Forum/BoardList_old.gspx");
                Assert.Contains("产品讨论", list);
                Assert.Contains("在线CRM", list);
            }
        }

        [Fact]
        public void MemberPagesOpen()
        {
            using (Site site = new Site())
            {
                Assert.Contains("/Forum/BoardList.gspx", site.Page("/Member/RegisterAgreement.gspx"));
                site.Page("/Member/RegisterSuccess.gspx");
                site.Page("/Member/EditMember.gspx");
            }
        }

        /// <summary>
        /// CheckUser is posted as a plain form outside any Site session. The sign is
        /// StringUtils.MD5 of name, password and the sign key, joined in that order. A wrong sign
        /// answers 500 with its message, and a wrong password with a matching sign gives the
        /// password message.
        /// </summary>
        [Fact]
        public void SoapCheckUserNeedsTheSignAndTheRightPassword()
        {
            string name;
            using (Site site = new Site())
                name = site.Register();
            using (HttpClient client = new HttpClient())
            {
                Func<string, string, HttpResponseMessage> check = (password, sign) => client.PostAsync(Site.Url + "/MisaLioService.asmx/CheckUser",
                    new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", name }, { "password", password }, { "signText", sign } })).Result;
                Assert.Equal(HttpStatusCode.OK, check("secret1", StringUtils.MD5(name + "secret1" + "YOUR_SIGN_KEY")).StatusCode);
                HttpResponseMessage badSign = check("secret1", "0");
                Assert.Equal(HttpStatusCode.InternalServerError, badSign.StatusCode);
                Assert.Contains("非法的方法调用！", badSign.Content.ReadAsStringAsync().Result);
                Assert.Contains("密码不正确！", check("bad", StringUtils.MD5(name + "bad" + "YOUR_SIGN_KEY")).Content.ReadAsStringAsync().Result);
            }
        }
    }
}

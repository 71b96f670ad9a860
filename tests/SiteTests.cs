/*
 * Exercises a freshly started Site through three facts: the error page's message and today's date,
 * the redirect of a signed-out visitor from a member page to the login page, and a login call
 * checking the verification code before the user. Each fact creates and disposes its own Site, and
 * tests run one at a time.
 */
using System;
using System.Net;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MisaLio.Tests
{
    /// <summary>The site as it starts: the error page, the login gate and the verification code.</summary>
    public class SiteTests
    {
        [Fact]
        public void ErrorPageShowsItsMessageAndTheTime()
        {
            using (Site site = new Site())
            {
                string page = site.Page("/Error.gspx");
                Assert.Contains("服务器好象发生了一个微小的错误", page);
                Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), page);
            }
        }

        [Fact]
        public void NeedLoginPageSendsAVisitorToTheLoginPage()
        {
            using (Site site = new Site())
            {
                var response = site.Get("/Member/ModifyPassword.gspx");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("/Login.gspx", response.Headers.Location.ToString());
            }
        }

        [Fact]
        public void LoginChecksTheVerificationCodeBeforeTheUser()
        {
            using (Site site = new Site())
            {
                string code = site.VerificationCode();
                var wrong = site.Call("/Login.gspx", "UserLogin", ("userName", "nobody"), ("password", "x"), ("verificationCode", code + "X"), ("expireType", "OnlyInBrowser"));
                // Appending X makes the code wrong whatever it was, so the call fails with the
                // wrong-code message.
                Assert.Equal((500, (object)"验证码不正确"), wrong);
                var right = site.Call("/Login.gspx", "UserLogin", ("userName", "nobody"), ("password", "x"), ("verificationCode", code), ("expireType", "OnlyInBrowser"));
                // The same unknown user with the correct code now gets user-not-found, showing the
                // code passed first.
                Assert.Equal((500, (object)"找不到用户！"), right);
            }
        }
    }
}

/*
 * At startup this registers the tag library, the login page and online-user tracking, then loads
 * configuration from the database. It also installs this class as the framework's DbHelper
 * factory. As the alternate-login handler, it tries a cookie-based login on each check and reports
 * success by whether a user id is now set.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using Carpa.Web.Script;
using Carpa.Common;
using Carpa.Web.Common;
using Carpa.Dialog;
using Carpa.Web;
using MisaLio.Tags;

namespace MisaLio
{
    public class Global : System.Web.HttpApplication, IAlternateLogin, IDbHelperCreator
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            MisaLioTagLibrary.Register();
            Page.RegisterLoginPage("~/Login.gspx", "LoginUserInfo");
            OnlineUserManager.Init();

            using (var d = AppUtils.CreateDbHelper())
            {
                AppUtils.UpdateConfigs(d);
            }
            Carpa.Web.Script.Settings.DefaultWebRequestTimeout = 120;
            Carpa.Web.Script.Settings.DbHelperCreator = this;
        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Any exception from the cookie login is swallowed, so a bad cookie just leaves the
        /// visitor logged out. The result depends only on LoginUserId afterwards.
        /// </summary>
        bool IAlternateLogin.CheckAlternateLogin(HttpContext context)
        {
            try
            {
                MisaLio.Member.MemberHelper.LoginWithCookieInfo(context.Request.UserHostAddress);
            }
            catch
            {
            }
            return AppUtils.LoginUserId != 0;
        }

        private void Application_Error(object sender, EventArgs e)
        {
        }

        public DbHelper CreateDbHelper()
        {
            return AppUtils.CreateDbHelper();
        }
    }
}

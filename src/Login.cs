/*
 * Serves the login page and its AJAX login method. A user who is already logged in is redirected
 * to the board list. Otherwise the form is pre-filled from a remembered-login cookie when that
 * cookie's rememberme value is "true".
 */
using System;
using System.Web;
using Carpa.Web.Ajax;
using Carpa.Web.Script;

namespace MisaLio
{
    public class Login : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            // Navigation targets for the page template.
            HashObject hash = new HashObject();
            hash["mainurl"] = "~/Main.gspx";
            hash["forumurl"] = "~/Forum/BoardList.gspx";
            Context["dataSource"] = hash;

            // A nonzero LoginUserId means a session already exists, so the form is skipped.
            if (AppUtils.LoginUserId != 0)
            {
                //如果已经完成登录，则跳转到论坛版块列表
                Context.Response.Redirect(Context.ConvertUrl("~/Forum/BoardList.gspx"));
            }
            else
            {
                Context["ForumName"] = Forum.ForumHelper.ForumName;
                //处理记住密码
                HttpCookie loginCookie = Request.Cookies["RalrarixForumLogin"];
                // When the cookie exists but has no rememberme value, ToString is called on null.
                if ((loginCookie != null) && (loginCookie["rememberme"].ToString().Equals("true")))
                {
                    // The stored username is URL-encoded, so it is decoded before it is shown.
                    Context["username"] = HttpUtility.UrlDecode(loginCookie["username"]);
                    Context["rememberme"] = Convert.ToBoolean(loginCookie["rememberme"]);
                }
                else
                {
                    Context["username"] = "";
                    Context["rememberme"] = false;
                }
            }

        }

        /// <summary>
        /// Hands the whole login to MemberHelper.Login. The DbHelper is disposed when the call
        /// returns or throws.
        /// </summary>
        [WebMethod]
        public void UserLogin(string userName, string password, string verificationCode, Member.LoginExpireType expireType)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Member.MemberHelper.Login(dbHelper, userName, password, verificationCode, expireType);
            }
        }
    }
}

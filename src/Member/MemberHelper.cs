/*
 * Handles member login, logout, registration and password change against the user table, keeping
 * login state in the session and in a login cookie. A typed login checks the password column,
 * after which ReadAndCheckUser stores a new random value in truepassword and InternalLogin writes
 * that value, encrypted, into the cookie. On later requests with no logged-in user, CheckLoginInfo
 * reads the cookie and logs in with that value against truepassword. Every successful login puts
 * the user row in the session and updates login count, time, IP and possibly score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using Carpa.Web.Script;
using Carpa.Web.Common;
using System.Web.SessionState;

namespace MisaLio.Member
{
    public class MemberHelper
    {
        /// <summary>
        /// Cookies are cleared first, then the session is abandoned and its cached entries and
        /// online-user record removed using the same session object.
        /// </summary>
        public static void Logout()
        {
            ClearCookie();

            HttpSessionState session = HttpContext.Current.Session;
            session.Abandon();

            SessionCacheManager.Clear(session);
            OnlineUserManager.Logout(session);
        }

        /// <summary>
        /// Hashes the bytes of str in the system default code page and returns 32 lowercase hex
        /// digits; PadLeft keeps small bytes two wide, so 0x0a gives '0a', not 'a'.
        /// </summary>
        public static string MD5(string str)
        {
            byte[] b = Encoding.Default.GetBytes(str);
            b = new MD5CryptoServiceProvider().ComputeHash(b);
            string ret = "";
            for (int i = 0; i < b.Length; i++)
            {
                ret += b[i].ToString("x").PadLeft(2, '0');
            }

            return ret;
        }

        /// <summary>
        /// Saves the user name and the encrypted password, both URL-encoded, in one multi-value
        /// cookie. OnlyInBrowser and any unlisted value leave Expires unset, giving a
        /// browser-session cookie. Only rememberMe sets rememberme to true, which ClearCookie
        /// reads.
        /// </summary>
        public static void WriteToCookie(string username, string password, LoginExpireType expireType)
        {
            HttpCookie cookie = new HttpCookie("RalrarixForumLogin");
            password = Carpa.Common.StringUtils.Encrypt(password);

            cookie["username"] = HttpUtility.UrlEncode(username);
            cookie["password"] = HttpUtility.UrlEncode(password);
            cookie["rememberme"] = "false";
            switch (expireType)
            {
                case LoginExpireType.ForEver:
                    cookie.Expires = DateTime.Now.AddYears(10);
                    break;

                case LoginExpireType.OneMonth:
                    cookie.Expires = DateTime.Now.AddMonths(1);
                    break;

                case LoginExpireType.OneDay:
                    cookie.Expires = DateTime.Now.AddDays(1);
                    break;

                case LoginExpireType.OneHour:
                    cookie.Expires = DateTime.Now.AddHours(1);
                    break;

                case LoginExpireType.rememberMe:
                    cookie.Expires = DateTime.Now.AddDays(5);
                    cookie["rememberme"] = "true";
                    break;

                case LoginExpireType.OnlyInBrowser:
                    break;

                default:
                    break;
            }

            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Expires the MisaLioLogin cookie. The login cookie is expired outright when none was sent
        /// or rememberme is not true; otherwise it is rewritten for five more days.
        /// </summary>
        private static void ClearCookie()
        {
            HttpCookie HomeLoginCookie = new HttpCookie("MisaLioLogin");
            HomeLoginCookie.Expires = DateTime.Now.AddDays(-1);
            HttpContext.Current.Response.Cookies.Add(HomeLoginCookie);

            HttpCookie loginCookie = HttpContext.Current.Request.Cookies["RalrarixForumLogin"];
            HttpCookie cookie = new HttpCookie("RalrarixForumLogin");
            if (loginCookie == null || loginCookie["rememberme"] != "true")
                cookie.Expires = DateTime.Now.AddDays(-1);
            else
            {
                // 记住用户名，但不再保存密码
                cookie["username"] = loginCookie["username"];
                cookie["rememberme"] = "true";
                cookie.Expires = DateTime.Now.AddDays(5);
            }
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        private static void RecordLogins(DbHelper dbHelper, ulong userid, string ip, bool addScore)
        {
            dbHelper.AddParameter("@userid", userid);
            dbHelper.AddParameter("@now", DateTime.Now);

            string ipSetter = string.Empty;
            if (!string.IsNullOrEmpty(ip))
            {
                dbHelper.AddParameter("@ip", ip);
                ipSetter = ", userlastip=@ip ";
            }

            if (addScore)
            {
                dbHelper.AddParameter("@addscore", AppUtils.GetIntConfig(AppUtils.SystemConfig.perLoginScore, 1));

                ipSetter += ", score = score + @addscore";
            }

            string sql = string.Format(@"update user set loginnum=loginnum+1, 
                latestlogindatetime=@now{0} where id=@userid", ipSetter);

            dbHelper.ExecuteNonQuerySQL(sql);

            OnlineUserManager.Login(HttpContext.Current.Session, userid, ip);
        }

        public static IHashObject QueryUserInfo(DbHelper dbHelper, ulong userId)
        {
            dbHelper.AddParameter("@userid", userId);
            return dbHelper.SelectFirstRow("select * from user where id=@userid");
        }

        /// <summary>
        /// Requires a logged-in user whose stored hash equals MD5(oldPassword), then writes the
        /// whole fetched row back with the new hash.
        /// </summary>
        public static void ModifyPassword(DbHelper dbHelper, string newPassword, string oldPassword)
        {
            if (AppUtils.LoginUserId == 0)
            {
                throw new Exception("没有登录！");
            }

            IHashObject data = QueryUserInfo(dbHelper, AppUtils.LoginUserId);
            if (data == null)
            {
                throw new Exception("找不到用户");
            }

            if (data["password"].ToString() != MD5(oldPassword))
            {
                throw new Exception("密码不正确");
            }

            data["password"] = MD5(newPassword);
            dbHelper.Update("user", "id", data);
        }

        static void WriteToSession(IHashObject userInfo)
        {
            AppUtils.CurrentSession["LoginUserInfo"] = userInfo;
        }

        /// <summary>
        /// True only if a previous login time exists on an earlier calendar day, because the
        /// integer part of ToOADate is the day number. A login yesterday at 23:59 qualifies at
        /// 00:01 today; one earlier today does not.
        /// </summary>
        static bool NeedAddScore(IHashObject data)
        {
            return data.ContainsKey("latestlogindatetime") &&
                   data["latestlogindatetime"] != DBNull.Value &&
                   Math.Truncate(((DateTime)data["latestlogindatetime"]).ToOADate()) < Math.Truncate(DateTime.Now.ToOADate());
        }

        /// <summary>
        /// Checks the cookie value against truepassword; passwordIsTemp=true skips regeneration, so
        /// the stored value stays the same.
        /// </summary>
        public static IHashObject Login_TempPassword(DbHelper dbHelper, string username, string temppassword, string ip)
        {

            IHashObject data = ReadAndCheckUser(dbHelper, username, temppassword, true);
            WriteToSession(data);

            RecordLogins(dbHelper, (ulong)data["id"], ip, NeedAddScore(data));

            return data;
        }

        /// <summary>
        /// Both outputs are empty when no login cookie was sent.
        /// </summary>
        public static void ReadFromCookie(out string userName, out string password)
        {
            userName = string.Empty;
            password = string.Empty;
            HttpCookie cookie = HttpContext.Current.Request.Cookies["RalrarixForumLogin"];
            if (cookie != null)
            {
                userName = HttpUtility.UrlDecode(cookie["username"]);
                password = HttpUtility.UrlDecode(cookie["password"]);
                password = Carpa.Common.StringUtils.Decrypt(password);

            }

        }

        /// <summary>
        /// Any failure of the cookie login, such as an unknown user or a mismatched value, is
        /// caught and the cookies are cleared instead of the request failing.
        /// </summary>
        public static void CheckLoginInfo()
        {
            try
            {
                if (AppUtils.LoginUserId == 0)
                {
                    LoginWithCookieInfo(HttpContext.Current.Request.UserHostAddress);
                }
            }
            catch
            {
                ClearCookie();
            }
        }

        public static void LoginWithCookieInfo(string ip)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                string userName;
                string password;
                ReadFromCookie(out userName, out password);
                // A cookie holding only the user name, as ClearCookie leaves it, skips the
                // automatic login.
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                {
                    return;
                }

                Login_TempPassword(dbHelper, userName, password, ip);
            }
        }

        /// <summary>
        /// passwordIsTemp picks the column compared with MD5(password): truepassword for cookie
        /// logins, password for typed ones. Rows with isdeleted other than 0 are not found.
        /// </summary>
        public static IHashObject ReadAndCheckUser(DbHelper dbHelper, string username, string password, bool passwordIsTemp)
        {
            dbHelper.AddParameter("@username", username);

            IHashObject userData = dbHelper.SelectFirstRow("select * from user where name=@username and isdeleted=0");
            if (userData == null)
            {
                throw new Exception("找不到用户！");
            }

            string realPasswordKey = "password";
            if (passwordIsTemp)
                realPasswordKey = "truepassword";
            if (MD5(password) != userData[realPasswordKey].ToString())
            {
                throw new Exception("密码不正确！");
            }

            // After a typed login, the first 20 characters of a new GUID string, shaped
            // xxxxxxxx-xxxx-xxxx-x, become the one-time value. Only its MD5 is stored, and the
            // plain value goes into the row so that InternalLogin can put it in the cookie.
            if (!passwordIsTemp)
            {
                // 每次成功登录后用户设置的密码只用一次，必须重新输入
                string truePassword = Guid.NewGuid().ToString().Substring(0, 20);

                dbHelper.AddParameter("@id", userData["id"]);
                dbHelper.AddParameter("@truepassword", MD5(truePassword));
                dbHelper.ExecuteNonQuerySQL("update user set truepassword=@truepassword where id=@id");
                userData["truepassword"] = truePassword;
            }

            AppUtils.UpdateConfigs(dbHelper);

            return userData;
        }

        /// <summary>
        /// No verification code check happens here; Login and RegisterMember do that before
        /// calling. The cookie gets truepassword, not the typed password.
        /// </summary>
        public static void InternalLogin(DbHelper dbHelper, string userName, string password, LoginExpireType expireType)
        {
            IHashObject data = ReadAndCheckUser(dbHelper, userName, password, false);

            WriteToSession(data);

            RecordLogins(dbHelper, (ulong)data["id"], HttpContext.Current.Request.UserHostAddress, NeedAddScore(data));

            WriteToCookie(userName, (string)data["truepassword"], expireType);
        }

        /// <summary>
        /// A null code, or one not exactly equal to VerificationCode.LastValue, is rejected before
        /// any database access.
        /// </summary>
        public static void Login(DbHelper dbHelper, string userName, string password, string verificationCode, LoginExpireType expireType)
        {
            if (verificationCode == null || Carpa.Web.Script.UI.VerificationCode.LastValue != verificationCode)
            {
                throw new Exception("验证码不正确");
            }

            InternalLogin(dbHelper, userName, password, expireType);
        }

        public static void RegisterMember(DbHelper dbHelper, IDictionary<string, object> data)
        {
            if (data["verificationCode"] == null || Carpa.Web.Script.UI.VerificationCode.LastValue != data["verificationCode"].ToString())
            {
                throw new Exception("验证码不正确");
            }
            // 处理数据 
            string username = data["username"].ToString().Trim();
            string password = data["password"].ToString().Trim();
            string email = data["email"].ToString().Trim();
            string tel = data["phone"].ToString().Trim();

            // 对比用户名 
            dbHelper.AddParameter("@username", username);
            // Any row with the same name, deleted or not, blocks registration.
            if (int.Parse((dbHelper.ExecuteScalerSQL("select count(*) from user where name=@username").ToString())) > 0)
            {
                throw new Exception("该用户已经注册了！");
            }
            
            ulong id = Carpa.Web.Script.DbHelper.NewCuid();
            dbHelper.AddParameter("@id", id);
            dbHelper.AddParameter("@username", username);
            dbHelper.AddParameter("@password", MD5(password));
            dbHelper.AddParameter("@registerdatetime", DateTime.Now);
            dbHelper.AddParameter("@latestlogindatetime", DateTime.Now);
            // latestlogindatetime is now, so NeedAddScore is false for the login that follows.
            // Only registerScore, default 10, is granted.
            dbHelper.AddParameter("@score", AppUtils.GetIntConfig(AppUtils.SystemConfig.registerScore, 10));
            dbHelper.AddParameter("@email", email);
            dbHelper.AddParameter("@phone", tel);
            dbHelper.ExecuteNonQuerySQL(@"insert into user (id, name, password, registerdatetime, latestlogindatetime,score,email,phone) 
                values (@id, @username, @password, @registerdatetime, @latestlogindatetime,@score,@email,@phone)");

            // The new member is logged in with a browser-session cookie.
            InternalLogin(dbHelper, username, password, LoginExpireType.OnlyInBrowser);
        }
    }
}

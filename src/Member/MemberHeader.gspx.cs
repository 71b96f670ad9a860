/*
 * Fills the member header with the login state, the user's name, a URL to come back to, and two
 * referral links built from the user id. MemberCenterHelper builds both links by passing
 * "RecommenderId=<id>" through StringUtils.Encrypt into the P parameter of the absolute Main.gspx
 * URL. One link is a bare URL and the other an HTML anchor around the logo. Logout is exposed as a
 * web method.
 */
using System;
using Carpa.Web.Ajax;
using System.Web;
using Carpa.Web.Script;
using Carpa.Common;
using Carpa.Dialog;
using System.Resources;
using System.Net.Sockets;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Carpa.Web.Script.Content;

namespace MisaLio.Member
{
    public class MemberHeader : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                this.Context["haveLogined"] = AppUtils.LoginUserId != 0;
                this.Context["loginUserName"] = AppUtils.LoginUserName;
                // A redirectUrl already in the context takes precedence; otherwise the raw request
                // URL is used.
                this.Context["currentUrl"] = this.Context["redirectUrl"] != null ? this.Context["redirectUrl"] : this.Request.RawUrl;
                // With nobody logged in the id is 0, so the links are still built and carry
                // RecommenderId=0.
                this.Context["htmlRefUrl"] = MemberCenterHelper.BuildHtmlRefUrl(AppUtils.LoginUserId);
                this.Context["refUrl"] = MemberCenterHelper.BuildRefUrl(AppUtils.LoginUserId);
            }
        }

        [WebMethod]
        public void Logout()
        {
            MemberHelper.Logout();
        }
    }

    public class MemberCenterHelper
    {
        public static string BuildHtmlRefUrl(ulong userId)
        {
            string template = @"<a href='{0}?P={1}' style='padding:5px 0px 5px 7px; border: 1px solid #d4d0c8;text-decoration: none;'>
    <img src='{2}' alt='网上管家婆' border='0'>
</a>";
            string baseUrl = AppUtils.ConvertToAbsoluteUrl("~/Main.gspx");
            string imageUrl = AppUtils.ConvertToAbsoluteUrl("~/images/logo.gif");
            // {0} is the absolute Main.gspx URL, {1} is the encrypted text (for user 42,
            // "RecommenderId=42"), and {2} is the absolute logo image URL.
            return String.Format(template, baseUrl, Carpa.Common.StringUtils.Encrypt("RecommenderId=" + userId.ToString()), imageUrl);
        }

        public static string BuildRefUrl(ulong userId)
        {
            string template = "{0}?P={1}";
            string baseUrl = AppUtils.ConvertToAbsoluteUrl("~/Main.gspx");
            return String.Format(template, baseUrl, Carpa.Common.StringUtils.Encrypt("RecommenderId=" + userId.ToString()));
        }
    }
}

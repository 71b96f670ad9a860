/*
 * Runs the email-based reset of a company admin password. SendModifyPasswordEmail verifies the
 * admin through ProductHelper and refuses a repeat within an hour for the same product and
 * company. It mails a link carrying a new apply id and its HMAC signature, then records the
 * request in forgetpassword. CheckUrl later checks the signature, the record's existence and its
 * three-day age. ModifyAdminPassword changes the password through ProductHelper and deletes the
 * record, so the link cannot be used again.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Carpa.Common;
using Carpa.Web.Script;
using NetEmail;
using NarniaServiceCenter;
using System.Net.Mail;
using System.Configuration;
using System.Web;

namespace MisaLio.Product
{
    public class ForgetPasswordHelper
    {
        /// <summary>
        /// Read once when the class is first used. If the setting is missing,
        /// Encoding.UTF8.GetBytes(null) in Sign throws ArgumentNullException.
        /// </summary>
        private static readonly string Key = ConfigurationManager.AppSettings["ForgetPasswordSignKey"];

        DbHelper dbHelper;

        public ForgetPasswordHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        /// <summary>
        /// Computes HMAC-SHA256 over the decimal text of the apply id and writes the 32 hash bytes
        /// as 64 lowercase hex characters. For example, a byte 0x0a becomes "0a".
        /// </summary>
        static string Sign(ulong applyId)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(applyId.ToString()));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 验证url有效性.
        /// </summary>
        /// <param name="applyId"></param>
        /// <param name="sign"></param>
        /// <returns>返回的记录</returns>
        public IHashObject CheckUrl(ulong applyId, string sign)
        {
            string signString = Sign(applyId);

            // The comparison is exact and case-sensitive, so the sign must be the lowercase hex
            // text that Sign produces.
            AppUtils.CheckError(sign != signString, "系统提供的URL已被修改，操作非法!");


            dbHelper.AddParameter("@applyId", applyId);
            IHashObject data = dbHelper.SelectFirstRow(@"select * from forgetpassword where applyid=@applyId");


            // No row means the link was already used, because ModifyAdminPassword deletes the row,
            // or the request was never recorded.
            AppUtils.CheckError(data == null, "管理员密码已被修改，如想再次修改密码，请重新返还登录页面点击忘记密码!");
            // The link expires three days after applytime. Example: a request at 10:00 on day 1 is
            // rejected from just after 10:00 on day 4.
            AppUtils.CheckError(((DateTime)data["applytime"]).AddDays(3) < DateTime.Now, "对不起，密码信已经超期，请重新返还登录页面点击忘记密码!");

            return data;
        }

        /// <summary>
        /// 发送重设密码邮件
        /// </summary>
        /// <returns>管理员邮箱</returns>
        public string SendModifyPasswordEmail(ulong productId, string companyName, string adminName)
        {
            ProductHelper helper = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);

            IHashObject data = helper.CheckCompanyAdminPower(companyName, adminName);


            // The rate check runs before any id is made or mail is sent, so a rejected request
            // leaves no trace.
            CheckCanApply(productId, companyName);
            ulong newId = DbHelper.NewCuid();

            string signString = Sign(newId);

            string email = (string)data["email"];

            string urlTemplate = "~/Product/NewPassword.gspx?ApplyId={0}&Sign={1}";

            string adminUrl = string.Format(urlTemplate, newId, signString);

            // The link must be absolute because it is opened from a mail client, not from within
            // the site.
            adminUrl = AppUtils.ConvertToAbsoluteUrl(adminUrl);

            IGPSendEmail msgObj = new GPSendEmailClass();
            string account = ConfigurationManager.AppSettings["SystemEmailAccount"];
            string smtpServer = ConfigurationManager.AppSettings["SystemEmailSmtp"];
            string password = ConfigurationManager.AppSettings["SystemEmailPassword"];

            try
            {
               
                msgObj.FromEmail = new MailAddress(string.Format("{0}@{1}", account, smtpServer)).ToString();
            }
            catch
            {
                throw new Exception("发送邮件信息中EMail地址错误!");
            }

            msgObj.Subject = "网上管家婆重设密码";

            msgObj.IsBodyHtml = true;

            
            // The admin name is HTML-encoded because the body is sent as HTML. The URL is built on
            // the server from the id and hex signature.
            msgObj.Message = "========= 自动发送的讯息，请勿回复 ==========<br/>" 
                             + HttpUtility.HtmlEncode(adminName) + "  你好<br/>" 
                             + " 要重新设置密码，请单击以下链接:<a href='" + adminUrl + "' target='_blank'>" + adminUrl + "</a><br/><br/>===================================";
            

            try
            {
                msgObj.ToEmail = email;
            }
            catch
            {
                throw new Exception("管理员邮箱地址错误！");
            }

            // The mail is sent before the insert. If sending throws, no record is written, so the
            // one-hour limit is not used up. If the insert fails after sending, the mailed link
            // fails CheckUrl as "not found".
            SendMail(msgObj, account,password,smtpServer);

            HashObject insertData = new HashObject();
            insertData["applyid"] = newId;
            insertData["productid"] = productId;
            insertData["companyname"] = companyName;
            insertData["applytime"] = DateTime.Now;
            dbHelper.Insert("forgetpassword", insertData);

            return email;
        }

        /// <summary>
        /// 发送邮件
        /// </summary>
        private void SendMail(IGPSendEmail msg, string emailaccount, string emailpassword, string emailsmtp)
        {
            bool flagRet = false;
            try
            {
                msg.Account = emailaccount;
                msg.Password = emailpassword;
                msg.ServerHost = emailsmtp;
                // Always uses port 25 with login authentication, whatever server the settings
                // name.
                msg.Port = 25;
                msg.AuthType = GPAuthType.authLogin;

                flagRet = msg.Send();
                if (!flagRet)
                {
                    throw new Exception("邮件发送失败，请稍后再试!!");
                }
            }
            catch (Exception)
            {
                // Any exception, including the "not sent" one thrown above, is replaced by the
                // same generic message.
                flagRet = false;
                throw new Exception("邮件发送失败，请稍后再试!");
            }
        }

        /// <summary>
        /// 修改管理员密码
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="companyName"></param>
        /// <param name="newPassword"></param>
        public void ModifyAdminPassword(ulong applyId, ulong productId, string companyName, string newPassword)
        {
            ProductHelper helper = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);
            helper.ModifyAdminPassword(companyName, newPassword);

            // The record is deleted only after the password change returns. If ProductHelper
            // throws, the link stays valid until it expires.
            dbHelper.Delete("forgetpassword", "applyid", applyId);
        }


        void CheckCanApply(ulong productId, string companyName)
        {
            dbHelper.AddParameter("@productId", productId);
            dbHelper.AddParameter("@companyName", companyName);

            // max(applytime) is null when there is no earlier request, which arrives as DBNull and
            // allows sending.
            object lastApplyTime = dbHelper.ExecuteScalerSQL("select max(applytime) lastapplytime from forgetpassword where productid=@productId and companyname = @companyName");

            if (lastApplyTime == DBNull.Value)
                return;

            // Example: if the last request was at 14:20, new requests are rejected until after
            // 15:20.
            if (((DateTime)lastApplyTime).AddHours(1) >= DateTime.Now)
                throw new Exception("不能在1小时之内重复发送邮件！");
        }
    }
}

/*
 * Serves a forgotten-password request page. Initialize gives the form the referrer (or the home
 * URL), the product list and an empty data object. SendEmail checks the verify code and reads the
 * product id, company name and admin name from the posted data. ForgetPasswordHelper then sends
 * the reset email, and the method returns the address it went to.
 */
using Carpa.Common;
using Carpa.Web.Script;
using NarniaServiceCenter;
using Carpa.Web.Ajax;
using System.Net.Mail;
using NetEmail;

namespace MisaLio.Product
{
    public partial class ForgetPassword : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            if (Request.UrlReferrer != null)
                Context["urlReferrer"] = Request.UrlReferrer.ToString();
            else
                Context["urlReferrer"] = AppUtils.ConvertToAbsoluteUrl("~/Main.gspx");
            Context["productList"] = AppUtils.LoadProductList();

            IHashObject data = new HashObject();
            Context["data"] = data;

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "忘记密码" }, new string[] { Context.ConvertUrl("~/Main.gspx") });

        }

        [WebMethod]
        public string SendEmail(HashObject data)
        {
            AppUtils.CheckVerifyCode(data);

            ulong productId = AppUtils.FetchValue<ulong>(data, "productid");
            string companyName = AppUtils.FetchValue<string>(data,"companyname");
            string adminName = AppUtils.FetchValue<string>(data,"adminname");

            // The DbHelper lives only for this call. The helper uses it for the one-hour check and
            // for recording the request.
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                ForgetPasswordHelper helper = new ForgetPasswordHelper(dbHelper);
                return helper.SendModifyPasswordEmail(productId, companyName, adminName);
            }
        }
    }
}

/*
 * Serves a demo entry page. Initialize loads the trial product list and remembers the referrer, or
 * the home URL if there is none. It preselects a product from the ProductId request value, falling
 * back to the MisaLioDemo cookie. GetProductLoginUrl checks the verify code and tests the fixed
 * demo account through the product's helper. It then stores the chosen product in that cookie for
 * five days and returns the login URL built for the demo account.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using NarniaServiceCenter;
using System.Web;

namespace MisaLio.Product
{
    public partial class Demo : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["productList"] = AppUtils.LoadTryProductList();


            if (Request.UrlReferrer != null)
                Context["urlReferrer"] = Request.UrlReferrer.ToString();
            else
                Context["urlReferrer"] = AppUtils.ConvertToAbsoluteUrl("~/Main.gspx");



            IHashObject data = new HashObject();

            ulong id = DbHelper.ParseCuid(Request["ProductId"]);

            // A zero id, from a missing or unparsable ProductId, triggers the cookie fallback. If
            // the cookie is absent too, the id stays 0.
            if (id == 0)
            {
                HttpCookie cookie = Request.Cookies["MisaLioDemo"];

                if (cookie != null)
                    id = DbHelper.ParseCuid(cookie["productid"]);
            }

            data["productid"] = id;

            Context["data"] = data;

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "体验中心" }, new string[] { Context.ConvertUrl("~/Main.gspx") });


        }

        /// <summary>
        /// 取得产品的登录地址
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string GetProductLoginUrl(HashObject data)
        {
            AppUtils.CheckVerifyCode(data);

            const string companyName = "演示公司";
            const string userName = "演示用户";
            const string password = "";

            ulong productId = AppUtils.FetchValue<ulong>(data, "productid");

            ProductHelper helper = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);
            // Any failure of the login check is replaced by one fixed message, and the original
            // exception is discarded.
            try
            {
                helper.LoginCheck(companyName, userName, password);
            }
            catch
            {
                throw new Exception("演示账套功能还没有实现，请稍晚些时候再试！");
            }

            // The cookie is written only after the login check succeeds, so a later visit
            // preselects a product whose demo login worked.
            WriteToCookie(productId);

            return helper.BuildLoginUrl(companyName, userName, password);
        }

        private void WriteToCookie(ulong productId)
        {
            HttpCookie cookie = new HttpCookie("MisaLioDemo");
            cookie["productid"] = productId.ToString();
            cookie.Expires = DateTime.Now.AddDays(5);

            HttpContext.Current.Response.Cookies.Add(cookie);
        }
    }
}

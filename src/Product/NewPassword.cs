/*
 * Password reset page reached from a signed link. Initialize checks the link's ApplyId and Sign
 * with ForgetPasswordHelper.CheckUrl and exposes the returned application along with the product
 * list. ModifyPassword checks the verify code, checks the posted apply id and sign again, compares
 * the posted product and company with the stored application, and only then changes the admin
 * password.
 */
using System;
using Carpa.Web.Script;

namespace MisaLio.Product
{
    public class NewPassword : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            string sign = base.Request["Sign"];
            // ApplyId arrives as cuid text and is parsed to a number before it is checked.
            UInt64 applyId = DbHelper.ParseCuid(base.Request["ApplyId"]);

            this.Context["productList"] = AppUtils.LoadProductList();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                ForgetPasswordHelper helper = new ForgetPasswordHelper(dbHelper);
                Context["data"] = helper.CheckUrl(applyId,sign);
            }

            this.Context["pagePath"] = AppUtils.CreatePathObject(new String[]{"首页","修改密码"},new String[]{Context.ConvertUrl("~/Main.gspx")});
        }

        [Carpa.Web.Ajax.WebMethod]
        public void ModifyPassword(HashObject data)
        {
            AppUtils.CheckVerifyCode(data);   
            // The apply id is read again from the posted form, and checked with the link's sign.
            UInt64 applyId = AppUtils.FetchValue<UInt64>(data, "applyid");
            UInt64 productId = AppUtils.FetchValue<UInt64>(data, "productid");
            string companyName = AppUtils.FetchValue<String>(data, "companyname");
            string password = AppUtils.FetchValue<String>(data, "password");

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                ForgetPasswordHelper helper = new ForgetPasswordHelper(dbHelper);
                IHashObject apply = helper.CheckUrl(applyId, AppUtils.FetchValue<String>(data, "sign"));
                // Throws the tampered-URL message when either the product id or the company name
                // differs from the stored application.
                AppUtils.CheckError(productId != Convert.ToUInt64(apply["productid"]) || companyName != (string)apply["companyname"], "系统提供的URL已被修改，操作非法!");
                helper.ModifyAdminPassword(applyId, productId, companyName, password);


            }
        }
    }
}

/*
 * Company-details step of a purchase flow. Initialize passes ProductId and CompanyName from the
 * request into a register link, a data object and a breadcrumb. CheckCompanyExists, called from
 * the client, first compares the verification code and then asks the product's helper for the
 * company. It returns nothing, so the client learns of a failure only through the exception
 * message.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Script.UI;
using Carpa.Common;
using NarniaServiceCenter;
using Carpa.Web.Ajax;

namespace MisaLio.Shop
{
    //公司资料	
    public class InputCompany : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["registerUrl"] = "~/Product/Register.gspx?ProductId=" + Request["ProductId"];
            Context["data"] = InitDataObject(Request["CompanyName"]);
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "购买服务" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
        }

        [Carpa.Web.Ajax.WebMethodAttribute]
        public void CheckCompanyExists(UInt64 productId, string companyName, string verifyCode)
        {
            // The code check runs before any lookup, and the comparison is exact, so case and
            // spacing must match LastValue.
            if (VerificationCode.LastValue != verifyCode)
            {
                throw new Exception("验证码不正确");
            }
            ProductHelper ph = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);

            IHashObject companyInfo = ph.GetCompanyInfo(companyName);
            if (companyInfo == null) throw new Exception("公司名错误，请确认您输入的是正确的公司名！");
        }

        private IHashObject InitDataObject(string companyName)
        {
            IHashObject data = new HashObject();
            data["companyname"] = companyName;
            return data;
        }

    }
}

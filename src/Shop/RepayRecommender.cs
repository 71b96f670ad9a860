/*
 * Lets a company credit a recommender for its first purchase. The page method checks the
 * verification code, then the helper finds the recommender by name and verifies the company
 * admin's credentials through the product's helper. The request is rejected if the company already
 * has a fixed recommender, has no first order, that order already names a recommender, or the
 * order completed more than five days ago. An agent recommender is also written to the company,
 * and finally the order row gets the recommender id.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using NarniaServiceCenter;
using System.Transactions;
using UI = Carpa.Web.Script.UI;

namespace MisaLio.Shop
{
    public class RepayRecommender : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["productList"] = AppUtils.LoadProductList();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "回报推荐人" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }

        [WebMethod]
        public void Repay(HashObject data)
        {
            // The code is compared with the last generated verification value before any lookup is
            // done.
            if (UI.VerificationCode.LastValue != (string)data["verifycode"])
            {
                throw new Exception("验证码不正确");
            }

            RepayRecommenderHelper helper = new RepayRecommenderHelper();
            helper.Repay(data);
        }
    }

    public class RepayRecommenderHelper
    {
        public void Repay(IHashObject data)
        {
            string recommenderName = (string)data["recommendername"];
            ulong recommenderId = AppUtils.GetUserId(recommenderName);
            // An id of 0 means the name did not match any user.
            if (recommenderId == 0) throw new Exception(string.Format("推荐人【{0}】不存在！", recommenderName));

            ulong productId = DbHelper.ParseCuid(data["productid"]);

            ProductHelper productHelper = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);
            string companyName = (string)data["companyname"];
            IHashObject companyInfo = productHelper.CheckCompanyAdminPower(companyName, (string)data["adminname"], (string)data["adminpassword"]);

            ulong companyId = DbHelper.ParseCuid(companyInfo["companyid"]);

            ulong remoteRecommenderId = ShopUtils.GetFixedRecommenderId(companyInfo);
            // The same recommender submitted twice gets its own message; any other non-zero id
            // means a different recommender was already credited.
            if (remoteRecommenderId == recommenderId) throw new Exception("该公司已经回报过该推荐人，请不要重复提交！");
            if (remoteRecommenderId != 0) throw new Exception("该公司已经回报了其他推荐人，不能重复回报！");

            IHashObject orderInfo = ShopUtils.GetFirstOrderInfo(companyId);
            if (orderInfo == null) throw new Exception("该公司还没有进行过购买，请在第一次购买后5天之内再提交！");

            if ((ulong)orderInfo["recommenderid"] != 0) throw new Exception("该公司已经回报了其他推荐人，不能重复回报！");

            // An order completed at noon on the 1st is accepted until noon on the 6th, measured
            // against the server's local time.
            if (((DateTime)orderInfo["completedtime"]).AddDays(5) < DateTime.Now) throw new Exception("要回报推荐人，必须在第一次购买后5天之内提交回报信息！不允许继续提交");

            // Only an agent recommender is written to the company through the product helper; any
            // other recommender reaches only the order.
            if (AppUtils.IsAgentUser(recommenderId))
            {
                productHelper.ModifyCompanyRecommender(companyName, recommenderId);
            }

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                HashObject updateObject = new HashObject();
                updateObject["id"] = orderInfo["orderid"];
                updateObject["recommenderid"] = recommenderId;

                // Updates the orders row whose id is the first order's orderid, setting only
                // recommenderid.
                dbHelper.Update("orders", "id", updateObject);
            }
        }
    }
}

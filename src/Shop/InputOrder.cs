/*
 * Order entry page for an existing company. Initialize resolves the product's service helper and
 * requires that the company exists. It then builds a draft order, with the recommender rules in
 * InputOrderHelper, and gives the template the goods list, the company users and the invoice
 * goods. The company record is kept in page state so that CreateOrder can pass it along with the
 * submitted data, which is then also stored in the session.
 */
using System;
using System.Data;
using Carpa.Common;
using Carpa.Web.Script;
using MisaLio.Member;

using Carpa.Web.Ajax;
using Carpa.Web.JavaScript;
using MisaLio.Product;

namespace MisaLio.Shop
{
    public class InputOrder : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            ulong productGoodsInnerId = DbHelper.ParseCuid(Request["GoodsInnerId"]);
            string companyName = Request["CompanyName"];
            ulong productId = DbHelper.ParseCuid(Request["ProductId"]);
            NarniaServiceCenter.ProductHelper productHelper = NarniaServiceCenter.ProductHelper.GetHelper(productId, AppUtils.ConnectionString);

            IHashObject productInfo = AppUtils.LoadProduct(productId);
            IHashObject companyInfo = productHelper.GetCompanyInfo(companyName);
            // If no company is found for the name, the page stops here with the message, before
            // any order is built.
            AppUtils.AssertNotNull(companyInfo, "公司名错误，请确认您输入的是正确的公司名！");
            IHashObjectList companyUserInfos = productHelper.GetCompanyUsers(companyName);

            bool needInputRecommender = false;
            IHashObject orderInfo = InputOrderHelper.BuildNewOrder(productInfo, companyInfo, 
                companyUserInfos, productGoodsInnerId, ref needInputRecommender, productHelper, companyName);

            this["CompanyInfo"] = companyInfo;
            int type = companyInfo.GetValue<int>("type");

            Context["order"] = orderInfo;
            Context["goods"] = InputOrderHelper.LoadGoods(productId, type);
            Context["needInputRecommender"] = needInputRecommender;
            Context["userInfos"] = companyUserInfos;

            // The invoice goods are loaded by the fixed goods id 101. Their price is formatted as
            // a string for display.
            IHashObject invoiceGoodsInfo = ShopUtils.LoadGoods(101);
            Context["invoiceGoods"] = invoiceGoodsInfo;
            Context["invoicePrice"] = AppUtils.DecimalToStr(AppUtils.FetchValue<decimal>(invoiceGoodsInfo, "price"));

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "购买服务" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
		}

        [WebMethod]
        public void CreateOrder(HashObject data)
        {
            // Uses the company record stored during Initialize, not a record sent by the client.
            ShopUtils.CreateOrder(data, (IHashObject)this["CompanyInfo"]);
            // The data is stored only after ShopUtils.CreateOrder returns, so if creation throws,
            // the previous session value stays.
            AppUtils.CurrentSession["__CreatedOrder"] = data;
        }
    }

    public class InputOrderHelper
    {
        /// <summary>
        /// Appends one entry with id 0 and the name "(空)" at the end of the loaded list.
        /// </summary>
        public static IHashObjectList LoadGoods(ulong productId, int type)
        {
            IHashObjectList goodsList = ShopUtils.LoadGoodsList(productId, type);
            IHashObject goodsInfo = new HashObject();
            goodsInfo["id"] = 0;
            goodsInfo["name"] = "(空)";
            goodsList.Add(goodsInfo);
            return goodsList;
        }

        /// <summary>
        /// Builds the draft through the product helper and copies the contact name and phone from
        /// the company. It then decides the recommender. needInputRecommender ends true only for a
        /// company that has no first order and no recommender on file.
        /// </summary>
        public static IHashObject BuildNewOrder(IHashObject productInfo, 
            IHashObject companyInfo, IHashObjectList companyUserInfos, ulong goodsInnerId, 
            ref bool needInputRecommender, NarniaServiceCenter.ProductHelper productHelper, string companyName)
        {
            int type = companyInfo.GetValue<int>("type");
            IHashObject orderInfo = productHelper.BuildNewOrder(goodsInnerId, type, productInfo, companyUserInfos);

            orderInfo["contactor"] = companyInfo["contactor"];
            orderInfo["contactorphone"] = companyInfo["phone"];

            needInputRecommender = false;
            // The casts here and below need companyid and recommenderid stored as ulong and
            // completedtime as DateTime. Any other boxed type throws InvalidCastException.
            ulong companyId = (ulong)companyInfo["companyid"];

			ulong fixedRecommenderId = ShopUtils.GetFixedRecommenderId(companyInfo);	//后台添加的推荐人id
            IHashObject firstOrderInfo = ShopUtils.GetFirstOrderInfo(companyId);
            
            // The default is no recommender. Only the two branches below can set a non-zero id.
            orderInfo["recommenderid"] = 0;
            
            //needInputRecommender只和firstOrderInfo有关
            if (firstOrderInfo != null)
            {
                if ((ulong)firstOrderInfo["recommenderid"] != 0)
                {
                    // The first order's recommender counts only within two years of completion.
                    // For example, an order completed 23 months ago is inside that window, and one
                    // completed 25 months ago is not.
                    bool timeValid = ((DateTime)firstOrderInfo["completedtime"]).AddYears(2) > DateTime.Now;

                    // The recommender is reused only when the fixed recommender is set, is an
                    // agent and the window is still open. Otherwise the order keeps 0, and the
                    // user is not asked to enter one.
                    if (fixedRecommenderId > 0 && AppUtils.IsAgentUser(fixedRecommenderId) && timeValid)
                    {
                        // The fixed recommender must match the first order's recommender. A
                        // mismatch stops the order from being built, with an exception.
                        if ((ulong)firstOrderInfo["recommenderid"] != fixedRecommenderId)
                            throw new Exception("系统出现错误！本次推荐人Id与上次推荐人Id不一致！");

                        orderInfo["recommenderid"] = fixedRecommenderId;
                    }
                }
            }
            else
            {
                // With no first order, any recommender found for the company is used. Only when
                // none is found is the page told to ask the user for one.
                ulong recommenderId = ShopUtils.GetRecommenderId(companyInfo);

                if (recommenderId != 0)
                    orderInfo["recommenderid"] = recommenderId;
                else
                    needInputRecommender = true;
            }

            return orderInfo;
        }
    }
}

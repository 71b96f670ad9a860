/*
 * Builds several content pages. The upgrade-log page shows a paged list of log and plan entries
 * for one product, with a breadcrumb chosen by product id. The recent-news page lists a count of
 * items given by its run parameters. The recommendation page shows the top three referrers and the
 * current user's referral links. The customer-feedback page shows one feedback entry and offers an
 * AJAX delete.
 */
using System;
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class UpgradeSchemeList : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            // A missing productid converts to 0. Non-numeric text makes the conversion throw.
            ulong productID = Convert.ToUInt64(Request["productid"]);
            Context["list"] = new UpgradeSchemeListDataSource(productID);

            // Ids 1 to 5 each pick a product name and breadcrumb. Any other id leaves pagePath and
            // productname unset, but the list is still bound.
            switch (productID)
            {
                case 1:
                    // The last breadcrumb link is empty, so the current page is not linked.
                    Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G3", "升级日志" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/G3.gspx"), "" });
                    Context["productname"] = "在线进销存G3";
                    break;
                case 2:
                    Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G5", "升级日志" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/G5.gspx"), "" });
                    Context["productname"] = "在线进销存G5";
                    break;
                case 3:
                    Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线CRM E3", "升级日志" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/CrmE3.gspx"), "" });
                    Context["productname"] = "在线CRM E3";
                    break;
                case 4:
                    Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线CRM E5", "升级日志" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/CrmE5.gspx"), "" });
                    Context["productname"] = "在线CRM E5";
                    break;
                case 5:
                    Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G3网店版", "升级日志" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/G3EShop.gspx"), "" });
                    Context["productname"] = "在线进销存G3网店版";
                    break;
                default:
                    break;

            }

        }
    }

    public class UpgradeSchemeListParam
    {
        public ulong productid = 0;
    }

    public class UpgradeSchemeListDataSource : SqlPagerDataSource<UpgradeSchemeListParam>
    {
        public UpgradeSchemeListDataSource(ulong productid)
            : base(AppUtils.ConnectionString)
        {
            // The product id is kept in queryParams until the pager calls DoPrepare.
            queryParams.productid = productid;
        }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {

            // The ulong product id is formatted straight into the SQL. Rows with type 1 are
            // labeled '日志'; every other type is labeled '计划'. The newest rows come first.
            pagerParams.SelectClause = string.Format("select log.*,(case log.type when 1 then '日志' else '计划' end ) as typename from updatelog log where productid={0} order by datetime desc", queryParams.productid);

        }


    }


    /// <summary>
    /// Shows the most recent news items.
    /// </summary>
    public class RecentInfoNews : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The number of items comes from the page's run parameters. A value that is not
                // numeric makes the conversion throw.
                int count = Convert.ToInt32(Context.RunParams);
                Context["list"] = OtherHelper.QueryRecentInfoNews(dbHelper, count);
            }
        }

        void DoServerRowRendering(object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            // Delegates row formatting to the shared info-news helper, which receives 14.
            InfoNewsPanelHelper.DoServerRowRendering(sender, e, 14);
        }

    }

    /// <summary>
    /// Lists the top referrers and builds referral links for the current user.
    /// </summary>
    public class RecommendGift : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["RecommenderList"] = GetRecommenderList();

            Context["login"] = AppUtils.HasLogin;
            // These links are built even when no one is logged in; LoginUserId is then passed as
            // it is.
            Context["htmlRefUrl"] = Member.MemberCenterHelper.BuildHtmlRefUrl(AppUtils.LoginUserId);
            Context["refUrl"] = Member.MemberCenterHelper.BuildRefUrl(AppUtils.LoginUserId);
        }

        /// <summary>
        /// Each referrer's figure is 20% of their order totals, rounded to a whole number. For
        /// example, orders of 1000 and 250 give 1250 × 0.2 = 250. Only the three largest are
        /// returned.
        /// </summary>
        IHashObjectList GetRecommenderList()
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {

                return dbHelper.Select(@"select b.name,ROUND(SUM(total)*0.2,0)as money from orders a
                        left join user b on a.recommenderId = b.id
                        where a.recommenderId > 0                        
                        group by a.recommenderId 
                        order by ROUND(SUM(total)*0.2,0) desc                        
                        limit 3");
            }
        }

    }

    /// <summary>
    /// 客户见证明细
    /// </summary>
    public class CustomerFeedbackDetail : Page
    {
        /// <summary>
        /// 客户见证明细初始化
        /// </summary>
        public override void Initialize()
        {
            // Loads one customer feedback entry for display. Both a zero id and a missing row stop
            // the page with an error.
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "客户见证", "正文" }, new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Other/CustomerFeedback.gspx") });

            //先验证用户是否登录（cookie）
            Member.MemberHelper.CheckLoginInfo();
            // ParseCuid turns the Id parameter into the numeric key checked next.
            ulong customerFeedbackId = DbHelper.ParseCuid(RequestParams["Id"]);
            AppUtils.AssertNotZero(customerFeedbackId, "找不到客户信息！");

            //查询客户信息
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObject row = CustomerFeedbackHelper.QueryCustomerFeedback(dbHelper, customerFeedbackId);
                AppUtils.AssertNotNull(row, "找不到客户信息");
                // A missing or empty photo is replaced with the site's default image, so the
                // template always gets a URL.
                if (string.IsNullOrEmpty(row["customerphoto"] as string))
                {
                    row["customerphoto"] = Context.ConvertUrl("~/images/forum/nophoto.gif");
                }
                Context["customerFeedbackId"] = row["id"];
                Context["customerFeedbackDetail"] = row;
                // The template uses this flag to decide whether to offer deletion.
                Context["isManager"] = AppUtils.LoginUserIsManager;
            }
        }

        /// <summary>
        /// 删除客户信息
        /// </summary>
        /// <param name="id"> 客户信息ID</param>
        [Carpa.Web.Ajax.WebMethod]
        public void DeleteCustomerFeedback(ulong id)
        {
            // Deletion and any permission check happen inside CustomerFeedbackHelper.
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                new CustomerFeedbackHelper().DeleteCustomerFeedback(dbHelper, id);
            }
        }
    }
}

/*
 * Builds the home page. It checks login state, turns an encrypted recommender link into a cookie,
 * and fills Context with ad settings, login flags, three registration counts and seven customer
 * feedback entries. A valid P parameter ends in a redirect back to the bare home page once the
 * cookie is written. InitCustomerList shows full details for the first three feedbacks and only a
 * title and link for the next four. Logout is the class's only web method.
 */
namespace MisaLio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Carpa.Web.Script;
    using Carpa;
    using Carpa.Common;
    using Carpa.Web;
    using Carpa.Web.Ajax;
    using Carpa.Web.Script.Content;
    using System.Configuration;
    using System.Web;
    using MisaLio.Member;
    using MisaLio.Other;

    public class Main : DbPage
    {
        #region 页面初始化方法

        public override void Initialize()
        {
            base.Initialize();

            MemberHelper.CheckLoginInfo();

            string param = Request["P"];
            if (!string.IsNullOrEmpty(param))
            {
                // P decrypts to a URL query string that must contain RecommenderId; if the key is
                // missing, an exception is thrown.
                ulong recommenderId = ParseRecommenderId(param);
                // Redirecting only after a cookie was written drops the P parameter from the
                // address; an invalid recommender just lets the page render.
                if (WriteRecommenderToCookie(recommenderId)) Redirect("~/Main.gspx");
            }

            Context["pics"] = ConfigurationManager.AppSettings["MainPageAdPics"];
            Context["links"] = ConfigurationManager.AppSettings["MainPageAdLinks"];

            Context["loginUserName"] = AppUtils.LoginUserName;
            Context["haveLogined"] = AppUtils.HasLogin;
          
            Context["companycount_jxc"] = GetRegisteredNum(1);
            Context["companycount_eshop"] = GetRegisteredNum(2);
            Context["compnaycount_crm"] = GetRegisteredNum(3);
            // Passes the page's own DbHelper from DbPage; the seven rows requested match the count
            // InitCustomerList requires.
            InitCustomerList( OtherHelper.QueryRecentCustomerFeedbacks(DbHelper,7));
        }

        private void InitCustomerList(IHashObjectList customerlist)
        {
            // Indexes 0 to 6 are read below, so fewer than seven rows throws here rather than
            // failing part way through.
            if (customerlist.Count < 7) throw new System.Exception("请确保至少有七个客户用于显示控制！");

            Context["fb1url"] = customerlist[0]["url"];
            // The level is scaled by 18, so customerlevel 4 gives 72.
            Context["fb1customerLevel"] = (Convert.ToInt32(customerlist[0]["customerlevel"]) * 18);
            Context["fb2customerLevel"] = Convert.ToInt32(customerlist[1]["customerlevel"]) * 18;
            Context["fb3customerLevel"] = Convert.ToInt32(customerlist[2]["customerlevel"]) * 18;
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The image value is element 1 of the array GetFileUrl returns for the logo's file
                // id.
                Context["fb1customercimage"] = MisaLio.File.FileHelper.GetFileUrl(dbHelper, Convert.ToUInt64(customerlist[0]["customerlogo"]))[1];
                Context["fb2customercimage"] = MisaLio.File.FileHelper.GetFileUrl(dbHelper, Convert.ToUInt64(customerlist[1]["customerlogo"]))[1];
                Context["fb3customercimage"] = MisaLio.File.FileHelper.GetFileUrl(dbHelper, Convert.ToUInt64(customerlist[2]["customerlogo"]))[1];


            }
            Context["fb1customername"] = customerlist[0]["customername"];
            Context["fb1title"] = AppUtils.GetShortString(customerlist[0]["title"].ToString(), 20);
            Context["fb1digest"] = AppUtils.GetShortString(customerlist[0]["digest"].ToString(), 50);

            Context["fb2url"] = customerlist[1]["url"];
            Context["fb2customername"] = customerlist[1]["customername"];
            Context["fb2title"] = AppUtils.GetShortString(customerlist[1]["title"].ToString(), 20);
            Context["fb2digest"] = AppUtils.GetShortString(customerlist[1]["digest"].ToString(), 50);

            Context["fb3url"] = customerlist[2]["url"];
            Context["fb3customername"] = customerlist[2]["customername"];
            Context["fb3title"] = AppUtils.GetShortString(customerlist[2]["title"].ToString(), 20);
            Context["fb3digest"] = AppUtils.GetShortString(customerlist[2]["digest"].ToString(), 50);
            // Entries four to seven show only a shortened title and a link.
            Context["fb4title"] = AppUtils.GetShortString(customerlist[3]["title"].ToString(), 20);
            Context["fb4url"] = customerlist[3]["url"];
            Context["fb5title"] = AppUtils.GetShortString(customerlist[4]["title"].ToString(), 20);
            Context["fb5url"] = customerlist[4]["url"];
            Context["fb6title"] = AppUtils.GetShortString(customerlist[5]["title"].ToString(), 20);
            Context["fb6url"] = customerlist[5]["url"];
            Context["fb7title"] = AppUtils.GetShortString(customerlist[6]["title"].ToString(), 20);
            Context["fb7url"] = customerlist[6]["url"];


            

        }

        #endregion

        #region 页面方法

        private ulong ParseRecommenderId(string p)
        {
            string url = StringUtils.Decrypt(p);
            IDictionary<string, string> param = AppUtils.ParseUrlParams(url);
            if (!param.ContainsKey("RecommenderId"))
            {
                throw new Exception("传入的url参数无效！");
            }
            ulong recommenderId = DbHelper.ParseCuid(param["RecommenderId"]);
            return recommenderId;
        }

        private bool WriteRecommenderToCookie(ulong recommenderId)
        {
            // A nonzero id that is not a valid user is treated as no recommender at all.
            if (recommenderId > 0 && !AppUtils.IsValidUser(recommenderId))
            {
                recommenderId = 0;
            }
            // Returning false means no cookie was written, and the caller does not redirect.
            if (recommenderId == 0) return false;
            // The MisaLioRecommender cookie holds the id under key Id and expires one year from
            // now.
            HttpCookie cookie = new HttpCookie("MisaLioRecommender");
            cookie.Expires = System.DateTime.Now.AddYears(1);
            cookie["Id"] = recommenderId.ToString();
            System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
            return true;
        }

        #endregion

        #region WebMethods

        [WebMethod]
        public void Logout()
        {
            MemberHelper.Logout();
        }

        #endregion

        #region 辅助方法
        /// <summary>
        /// 注册企业数统计 1 进销存普及版 2.进销存网店版 3.在线CRM
        /// </summary>
        /// <returns></returns>
        static int GetRegisteredNum(int type)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                string name = string.Empty;
                // Types 1, 2 and 3 map to config rows named like the Context keys; any other type
                // leaves the name empty.
                if (type == 1) name = "companycount_jxc";
                if (type == 2) name = "companycount_eshop";
                if (type == 3) name = "compnaycount_crm";
                dbHelper.AddParameter("name",name);
                return dbHelper.ExecuteIntSQL("select value from config where name = @name");
            }
        }

        #endregion
    }
}

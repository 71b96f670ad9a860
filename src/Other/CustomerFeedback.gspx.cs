/*
 * Lists customer feedback in pages, with a breadcrumb and a manager flag for the view, and offers
 * a web method that deletes an entry by id. The data source selects non-deleted feedback along
 * with its trade type name, aliased as tradetype.
 */
namespace MisaLio.Other
{
    using Carpa.Web.Ajax;
    using Carpa.Web.Script;
    using Carpa.Web.Script.Content;
    using System.Collections.Generic;
    using MisaLio.Member;
    public class CustomerFeedback : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "客户见证" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[0]);
            MemberHelper.CheckLoginInfo();
            Context["isManager"] = AppUtils.LoginUserIsManager;
            Context["list"] = new CustomerFeedbackDataSource();
        }

        [WebMethod]
        public void DeleteCustomerFeedback(ulong id)
        {
            using(DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The helper is disposed after the delete; no transaction is opened here.
                new CustomerFeedbackHelper().DeleteCustomerFeedback(dbHelper, id);
            }
        }

        /// <summary>
        /// Formats each row: an empty photo gets the default image, and content over 160 characters
        /// is cut, so 200 characters become the first 160 plus "....".
        /// </summary>
        void DoRowRendering(object sender, RowRenderingEventArgs e)
        {
            IDictionary<string, object> row = e.RowData;
            if (string.IsNullOrEmpty(row["customerphoto"] as string))
            {
                row["customerphoto"] = Context.ConvertUrl("~/images/forum/nophoto.gif");
            }
            if (row["content"].ToString().Length > 160) row["content"] = row["content"].ToString().Substring(0,160) + "....";
        }
    }



    public class CustomerFeedbackDataSource : SqlPagerDataSource
    {
        public CustomerFeedbackDataSource()
            : base(AppUtils.ConnectionString)
        { }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            pagerParams.SelectClause = @"select a.*,c.name tradetype from customerfeedbacks a 
                left join tradetype c on a.customertradetypeid = c.id where a.isdeleted=0";
        }
    }
}

/*
 * Paged data source for the recommendation report. It declares three optional filters, lets
 * MemberRecommendsHelper build the select for the logged-in user in DoPrepare, asks for a summary
 * of total, and after each page is selected passes the rows to FormatRecommends, which rounds
 * totals and appends a grand-total row.
 */
using System;

using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Member
{
    public class MemberRecommendsPagerSource : SqlPagerDataSource, ISqlPagerDataAfterSelect
    {
        public MemberRecommendsPagerSource(String connStr) : base(connStr)
        {
            // The keys start as null, so a filter the user leaves unset reaches the helper as null
            // and adds no condition.
            queryParams["begindate"] = null;
            queryParams["enddate"] = null;
            queryParams["companyname"] = null;
        }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            MemberRecommendsHelper helper = new MemberRecommendsHelper(dbHelper);

            // The helper registers its parameters on the DbHelper passed in here, which the pager
            // then uses for the select.
            pagerParams.SelectClause = helper.PrepareMemberRecommendsSQL(AppUtils.LoginUserId
                                        , (String)queryParams["begindate"], (String)queryParams["enddate"], (String)queryParams["companyname"]);
        }

        public override void AddSummaryItems(SummaryItemCollection items)
        {
            items.Add("total");
        }

        public void AfterSelect(DbHelper dbHelper, SqlPagerParams pagerParams, IHashObjectList list)
        {
            MemberRecommendsHelper helper = new MemberRecommendsHelper(dbHelper);
            helper.FormatRecommends(list, (String)queryParams["begindate"], (String)queryParams["enddate"], (String)queryParams["companyname"]);
        }
    }
}

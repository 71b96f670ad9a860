/*
 * Builds and runs the queries behind a member's recommendation report: completed orders whose
 * recommender is the given user, with item totals summed per order, optionally filtered by
 * completion date range and company name. PrepareMemberRecommendsSQL both returns the SQL text and
 * registers its parameters on the shared DbHelper, so that SQL has to run on the same helper.
 * CalcTotalSum wraps the query to get a grand total, and FormatRecommends rounds each row's total
 * and appends a total row.
 */
using System;
using System.Web;
using  Carpa.Web.Script;

namespace MisaLio.Member
{
    public class MemberRecommendsHelper
    {
        /// <summary>
        /// Supplied by the caller; every parameter registered by these methods goes onto this
        /// instance.
        /// </summary>
        private DbHelper dbHelper;

        public MemberRecommendsHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        public String PrepareMemberRecommendsSQL(UInt64 userId, String beginDate, String endDate, String companyName)
        {
            dbHelper.AddParameter("@recommenderid", userId);

            // The {0} slot receives the optional filter conditions, which hold only fixed text and
            // parameter names. Because the where clause tests g.goodstype, items with sms or
            // invoice goods are left out, and so are items with no matching goods row.
            String sql = @"select o.id as orderid, o.createtime, o.completedtime, o.recommenderid, 
                        max(i.companyid) as companyid, max(i.companyname) as companyname,
                        sum(i.total) as total 
                      from orders o 
                      join orderitems i on o.id=i.orderid 
                      left join goods g on i.goodsid=g.id
                      where o.status=1 and recommenderid=@recommenderid 
                            and g.goodstype<>'sms' and g.goodstype<>'invoice' {0}
                      group by o.id, o.createtime, o.completedtime, o.total, o.recommenderid
                      order by o.completedtime desc";
            String exp = String.Empty;

            if (!String.IsNullOrEmpty(beginDate))
            {
                dbHelper.AddParameter("@begindate", beginDate);
                exp += " and o.completedtime>=@begindate ";
            }
            if (!String.IsNullOrEmpty(endDate))
            {
                // The end date is moved one day later so that the <= test takes in the whole end
                // day; an end date of day N compares against midnight at the start of day N+1.
                dbHelper.AddParameter("@enddate", Convert.ToDateTime(endDate).AddDays(1));
                exp += " and o.completedtime<=@enddate ";
            }
            if (!String.IsNullOrEmpty(companyName))
            {
                // The company name goes through AppUtils.GetLikeStr before it is used as the like
                // pattern.
                dbHelper.AddParameter("@companynamestr", AppUtils.GetLikeStr(companyName));
                exp += " and i.companyname like @companynamestr ";
            }

            sql = String.Format(sql, exp);

            return sql;
        }

        public decimal CalcTotalSum(UInt64 userId, String beginDate, String endDate, String companyName)
        {
            String sql = PrepareMemberRecommendsSQL(userId, beginDate, endDate, companyName);
            // The report query becomes a subquery, and ifnull turns the empty-set sum into 0, so
            // Convert.ToDecimal gets a number even when no order matches.
            sql = String.Format(" select ifnull(sum(total), 0) from ({0}) x ", sql);
            return Convert.ToDecimal(dbHelper.ExecuteScalerSQL(sql));
        }

        public void FormatRecommends(IHashObjectList list, String beginDate, String endDate, String companyName)
        {
            foreach (IHashObject p in list)
            {
                // The custom # format rounds to a whole number with no group separators; 123.6
                // becomes "124".
                p["total"] = ((decimal)p["total"]).ToString("###############");
            }

            MemberRecommendsHelper helper = new MemberRecommendsHelper(dbHelper);
            // The grand total uses the same filters, but with the logged-in user's id.
            decimal sum = helper.CalcTotalSum(AppUtils.LoginUserId , beginDate , endDate , companyName);
            IHashObject last = new HashObject();
            // The appended row carries only a total, wrapped in HTML markup, and it is added after
            // all data rows.
            last["total"] = String.Format("<br/><font color=black><b>总计: {0}</b></font>", sum.ToString("##############"));            
            list.Add(last);
        }
    }
}

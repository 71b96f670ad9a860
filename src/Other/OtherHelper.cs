/*
 * Static query helpers for the site's content panels. Each method runs one select on the supplied
 * DbHelper and returns its rows. Most of them skip soft-deleted rows with isdeleted=0 and sort
 * newest first under a row limit. limit and type are int values appended to the SQL text, while
 * ids go in as named parameters registered just before the select.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    class OtherHelper
    {
        public static IHashObjectList QueryTradeTypes(DbHelper dbHelper)
        {
            return dbHelper.Select("select * from tradetype where isdeleted=0");
        }

        public static IHashObjectList QueryCustomers(DbHelper dbHelper)
        {
            return dbHelper.Select("select * from customer where isdeleted=0");
        }

        public static IHashObjectList QueryRecentCustomers(DbHelper dbHelper, int limit)
        {
            // Newest first, so a panel's later page (offset) goes on where this one stops.
            return dbHelper.Select("select a.*,b.name tradetype from customer a left join tradetype b on a.tradetypeid=b.id where a.isdeleted=0 order by a.adddatetime desc, a.id desc limit " + limit);
        }

        public static IHashObjectList QueryRecentInfoNews(DbHelper dbHelper, int limit)
        {
            // Entries flagged isnewest come first, and within each group the newest add time comes
            // first.
            return dbHelper.Select("select * from infonews where isdeleted=0 order by isnewest desc, adddatetime desc limit " + limit);
        }

        public static IHashObjectList QueryRecentCustomerAppraisement(DbHelper dbHelper, int limit)
        {
            return dbHelper.Select("select * from customerfeedbacks where isdeleted=0 order by addtime desc limit " + limit);
        }

        public static IHashObjectList QueryRecentCompanyNews(DbHelper dbHelper, int type, int limit)
        {
            // This query has no isdeleted filter, and rows are chosen by their numeric type; the
            // company news panel passes type 1.
            return dbHelper.Select("select * from newslink where type=" + type +" order by    datetime desc limit " + limit);
        }

        public static IHashObjectList QueryRecentCustomerFeedbacks(DbHelper dbHelper, int limit)
        {
            // Runs the same query text as QueryRecentCustomerAppraisement.
            return dbHelper.Select("select * from customerfeedbacks where isdeleted=0 order by addtime desc limit " + limit);
        }

        public static IHashObjectList QueryRecentPeriodical(DbHelper dbHelper, int limit)
        {
            return dbHelper.Select("select * from periodical where isdeleted=0 order by date desc limit " + limit);
        }

        public static IHashObjectList QueryRecentPeriodicalShow(DbHelper dbHelper)
        {
            // Returns the config row whose id is 6; RecentPeriodical reads its name column.
            return dbHelper.Select("select * from config where id=6 ");
        }
        public static IHashObjectList QueryRecentProducts(DbHelper dbHelper, ulong id)
        {
            dbHelper.AddParameter("@id", id);
            // Returns every product except the one with the given id.
            return dbHelper.Select("select * from product where id <> @id ");
        }

        public static IHashObjectList QueryUpdateLogList(DbHelper dbHelper, int limit, ulong productId)
        {
            dbHelper.AddParameter("@productId", productId);
            IHashObjectList list = dbHelper.Select(
                            @"select log.*,(case log.type when 1 then '日志' else '计划' end ) as typename
                           from updatelog log where productid = @productid order by  datetime desc  limit " + limit);
            return list;
        }
    }
}

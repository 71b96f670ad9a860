/*
 * Reads customer award rows newest first and fills two computed columns in the returned table.
 * limitdisgest is awarddescription shortened by AppUtils.GetShortString with 20. title is HTML
 * with the customer name in red, followed by that short text. One overload returns every row; the
 * other returns at most limit rows.
 */
using System.Linq;
using System.Data;
using Carpa.Web.Script;

namespace MisaLio.Other
{
    /// <summary>
    /// CustomerawardDataSource 的摘要说明
    /// </summary>
    public class CustomerawardDataSource
    {
        public DataTable DoQuery()
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The empty-string columns are declared in the query only so the loop can fill
                // them.
                string sql = @"select *, '' as limitdisgest,'' as title from customeraward   order by datetime desc ";
                DataTable dt = dbHelper.ExecuteSQL(sql);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    row["limitdisgest"] = AppUtils.GetShortString(row["awarddescription"].ToString(), 20);
                    row["title"] = string.Format("<font style=\"color:red\">{0}</font>{1}", row["customername"], row["limitdisgest"]);
                }

                return dt;
            }
        }


        public DataTable DoQuery(int limit)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // limit is an int written into the LIMIT clause, so 5 gives 'limit 5'.
                string sql = string.Format(@"select *, '' as limitdisgest,'' as title from customeraward   order by datetime desc limit {0}", limit);
                DataTable dt = dbHelper.ExecuteSQL(sql);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    row["limitdisgest"] = AppUtils.GetShortString(row["awarddescription"].ToString(), 20);
                    row["title"] = string.Format("<font style=\"color:red\">{0}</font>{1}", row["customername"], row["limitdisgest"]);
                }

                return dt;
            }
        }

    }
}

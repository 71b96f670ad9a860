/*
 * Fills two customer lists for a panel: list comes from OtherHelper with a count of 9, and list2
 * from a direct query over customers not marked deleted.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    public class CustomerListPanel : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Context["list"] = OtherHelper.QueryRecentCustomers(dbHelper,9);
                // "limit 9,9" skips nine rows and returns the next nine, newest first, with id
                // breaking ties between equal timestamps.
                Context["list2"] = dbHelper.Select("select * from customer where isdeleted=0 order by adddatetime desc, id desc limit 9,9");
            }
        }
    }
}

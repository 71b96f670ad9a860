/*
 * Page that lists the newest customer feedback entries, as many as its run parameters ask for, and
 * a shared helper that shortens long titles as rows render.
 */
using Carpa.Web.Script;
using System;
using System.Collections.Generic;
using Carpa.Web;

namespace MisaLio.Other
{
    public class CustomerAppraisement : Page
    {

        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // RunParams must convert to an int, and it becomes the query's row limit.
                int limit = Convert.ToInt32( Context.RunParams);
                Context["list"] = OtherHelper.QueryRecentCustomerAppraisement(dbHelper, limit);
            }
        }

        private void DoServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            CustomerAppraisementHelper.DoServerRowRendering(sender,e,14);
        }
    }

    public class CustomerAppraisementHelper
    {
        /// <summary>
        /// Titles longer than maxLength become their first maxLength-3 characters plus "...",
        /// exactly maxLength long; with 14, a 20-character title shows 11 characters and the
        /// ellipsis. maxLength must be at least 3.
        /// </summary>
        public static void DoServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e,int maxLength)
        {
            IDictionary<String, Object> data = (IDictionary<String, Object>)e.RowData;
            String title = data["title"] as String;
            if (!String.IsNullOrEmpty(title) && title.Length > maxLength)
            {
                data["title"] = title.Substring(0, maxLength-3) + "...";
            }
            // The hint keeps the full title, read before it was shortened.
            data["hint"] = title;
        }
    }
}

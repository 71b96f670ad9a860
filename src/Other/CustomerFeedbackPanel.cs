/*
 * Loads the most recent customer feedback entries for a panel, with the count from the run
 * parameters, and shortens titles per row for display.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;

namespace MisaLio.Other
{
    /// <summary>
    /// CustomerFeedbackPanel 的摘要说明
    /// </summary>
    public class CustomerFeedbackPanel : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // A null run parameter converts to 0.
                int queryCount = Convert.ToInt32(Context.RunParams);
                Context["list"] = OtherHelper.QueryRecentCustomerFeedbacks (dbHelper,queryCount);
                
            }
        }



        /// <summary>
        /// Titles over 14 characters are cut to 11 plus '...', so a 20-character title shows as 14;
        /// hint keeps the full title. adddate is unpadded month-day, e.g. 3-7.
        /// </summary>
        private void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            int MAX_TITLE_LENGTH = 14;
            IDictionary<string, object> row = (IDictionary<string, object>)e.RowData;
            string title = row["title"] as string;
            if (!string.IsNullOrEmpty(title) && title.Length > MAX_TITLE_LENGTH)
            {
                row["title"] = title.Substring(0, MAX_TITLE_LENGTH - 3) + "...";
            }
            row["hint"] = title;

            DateTime date = (DateTime)row["addtime"];
            row["adddate"] = string.Format("{0}-{1}", date.Month, date.Day);
        }
    }
}

/*
 * Panel page that loads recent company news rows into Context["list"] and reshapes each row as it
 * renders. The page's row handler passes a title limit of 18 to CompanyNewsPanelHelper. The helper
 * shortens long titles, keeps the full text in "hint" and turns the "datetime" value into a
 * month-day label.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.Ajax;
using System.Collections.Generic;
using Carpa.Web.Script.UI;

namespace MisaLio.Other
{
    //公司动态信息
    public class CompanyNewsPanel : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Context["list"] = OtherHelper.QueryRecentCompanyNews(dbHelper, 1, 4);
            }
        }

        #region Server Event
        private void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            CompanyNewsPanelHelper.DoServerRowRendering(sender, e, 18);
        }
        #endregion
    }
    public class CompanyNewsPanelHelper
    {
        /// <summary>
        /// maxLength must be at least 3, or Substring throws. With 18, a 25-character title becomes
        /// its first 15 characters plus "...", 18 in total, and shorter titles pass unchanged. The
        /// date label has no leading zeros, so month 3, day 7 shows as "3-7".
        /// </summary>
        public static void DoServerRowRendering(object sender, RowRenderingEventArgs e, int maxLength)
        {
            IDictionary<string, object> row = (IDictionary<string, object>)e.RowData;
            string title = row["title"] as string;
            if ((!string.IsNullOrEmpty(title)) && (title.Length > maxLength))
            {
                row["title"] = title.Substring(0, maxLength - 3) + "...";
            }
            row["hint"] = title;
            DateTime dateTime = (DateTime)row["datetime"];
            row["adddate"] = string.Format("{0}-{1}", dateTime.Month, dateTime.Day);
        }
    }
}

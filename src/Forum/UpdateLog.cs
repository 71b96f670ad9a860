/*
 * Page that lists the six newest update-log entries for one product, with a link to the full
 * upgrade list for it, and shortens long titles as each row renders.
 */
using Carpa.Web.Script;
using MisaLio.Other;
using System;
using System.Collections.Generic;
using System.Web;

namespace MisaLio.Forum
{
    public class UpdateLog : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The product id comes from the page's run parameters and must convert to an
                // unsigned integer; the same id feeds both the more link and the query.
                UInt64 productId = Convert.ToUInt64(Context.RunParams);
                Context["MoreUrl"] = "~/Other/UpgradeSchemeList.gspx?productid=" + productId;
                Context["list"] = OtherHelper.QueryUpdateLogList(dbHelper, 6, productId);
            }
        }

        /// <summary>
        /// 行绘制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DoServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<String, Object> data = (IDictionary<String, Object>)e.RowData;
            string title = data["title"] as String;
           
            // Titles over 15 characters become their first 12 plus "...", so the shown text is 15
            // long; a 20-character title shows 12 characters and the ellipsis.
            if (!String.IsNullOrEmpty(title) && title.Length > 15)
            {
                data["title"] = title.Substring(0, 12) + "...";
            }

            // The hint keeps the full title, read before it was shortened.
            data["hint"] = title;
        }
    }
}

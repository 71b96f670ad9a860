/*
 * Loads the most recent news items for an embedded news list, taking the number of items from the
 * page's run parameter. Each row is rendered through the shared news panel helper, with 14 passed
 * as its argument.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.JavaScript;
using Carpa.Common;
using MisaLio.Product;

namespace MisaLio.Other
{
    public class CompanyNews : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                int newsNum = Convert.ToInt32(Context.RunParams);
                Context["list"] = OtherHelper.QueryRecentInfoNews(dbHelper, newsNum);
            }
        }

        private void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            InfoNewsPanelHelper.DoServerRowRendering(sender, e, 14);
        }
    }
}

/*
 * Company news panel that lists the newest newslink rows of type 1, as many as its run parameters
 * ask for, and hands row rendering to CompanyNewsPanelHelper with a length of 14.
 */
using Carpa.Web.Script;
using System;
using System.Web;

namespace MisaLio.Other
{
    public class RecentCompanyNews : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                int limit = Convert.ToInt32( Context.RunParams);
                Context["list"] = OtherHelper.QueryRecentCompanyNews(dbHelper, 1, limit);
            }
        }

        private void DoServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            CompanyNewsPanelHelper.DoServerRowRendering(sender, e, 14);
        }
    }
}

/*
 * Periodical panel that reads a limit and a height from its run parameters, lists that many of the
 * newest periodicals, and loads config row 6, whose name becomes the page's url. Two row renderers
 * trim long text, one for title and one for value, and each keeps the full text as the hint.
 */
using Carpa.Web.Script;
using System;
using System.Collections.Generic;
using System.Web;

namespace MisaLio.Other
{
    public class RecentPeriodical : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // RunParams is expected as "<limit> <height>" split on one space. For example, "5
                // 200" shows 5 periodicals at height 200. With fewer than two parts, param[1]
                // throws.
                String runparams = Context.RunParams.ToString();
                String[] param = runparams.Split(' ');
                // The height stays a string and goes to the template as written.
                Context["height"] = param[1];
                IHashObjectList list = OtherHelper.QueryRecentPeriodical(dbHelper, Convert.ToInt32(param[0]));
                Context["list"] = list;
                IHashObjectList show = OtherHelper.QueryRecentPeriodicalShow(dbHelper);
                Context["show"] = show;
                // show[0] throws when config row 6 does not exist.
                Context["url"] = show[0]["name"];
            }
        }

        private void DoServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<String, Object> data = (IDictionary<String, Object>)e.RowData;
            String title = data["title"] as String;
            // Titles over 15 characters keep 12 plus "...", so the shown text is 15 long.
            if (!String.IsNullOrEmpty(title) && title.Length > 15)
            {
                data["title"] = title.Substring(0, 12) + "...";
            }
            data["hint"] = title;
        }
        private void ServerRowRendering(Object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<String, Object> data = (IDictionary<String, Object>)e.RowData;
            String value = data["value"] as String;
            // Values over 36 characters keep 33 plus "..."; a 40-character value becomes 33
            // characters and the ellipsis, 36 in all.
            if (!String.IsNullOrEmpty(value) && value.Length > 36)
            {
                data["value"] = value.Substring(0, 33) + "...";
            }
            data["hint"] = value;
        }
    }
}

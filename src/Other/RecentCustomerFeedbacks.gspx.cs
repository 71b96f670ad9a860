/*
 * Panel that shows the two newest customer feedback entries. It replaces each logo file id with a
 * URL, sets a background depending on a run parameter, and shortens the digest and the title as
 * each row renders.
 */
using Carpa.Web.Script;
using System;
using System.Collections.Generic;

namespace MisaLio.Other
{
    public class RecentCustomerFeedbacks : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            String bgStyle = String.Empty;
            // A false run parameter adds the background image; true leaves bgStyle empty.
            if (!Convert.ToBoolean(Context.RunParams))
                bgStyle = "background:url(../images/feedback_bg.gif);";
            Context["bgStyle"] = bgStyle;

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObjectList list = OtherHelper.QueryRecentCustomerFeedbacks(dbHelper, 2);
                foreach (IHashObject n in list)
                {
                    // customerlogo holds a file id on the way in; it is replaced by element 1 of
                    // FileHelper.GetFileUrl's result, with that string's first two characters
                    // removed.
                    n["customerlogo"] = MisaLio.File.FileHelper.GetFileUrl(dbHelper, Convert.ToUInt64(n["customerlogo"]))[1].Remove(0, 2);
                }
                Context["list"] = list;
            }
        }

        private void DoRowRendering(object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<String, Object> data = (IDictionary<String, Object>)e.RowData;
            String digest = data["digest"] as String;
            String title = data["title"] as String;
            
            // Digests over 14 characters keep 11 plus "..."; titles over 7 keep only 4 plus "...",
            // so a 10-character title shows 4 characters and the ellipsis.
            if (!String.IsNullOrEmpty(digest) && digest.Length > 14)
            {
                data["digest"] = digest.Substring(0, 11) + "...";
            }
            
            if (!String.IsNullOrEmpty(title) && title.Length > 7)
            {
                data["title"] = title.Substring(0, 4) + "...";
            }

            // The hint is blanked, so no full text is kept for this panel.
            data["hint"] = "";
        }
    }
}

/*
 * Builds the partner strip HTML: one linked image per partnerlink row in orderindex order, each
 * opening in a new window and using the name as alt text.
 */
using System;
using System.Linq;
using System.Text;
using Carpa.Web.Script;

namespace MisaLio.Other
{
    /// <summary>
    /// PartnerPanel 的摘要说明
    /// </summary>
    public class PartnerPanel : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            Context["partnerHtml"] = BuildPartnerHtml();
        }

        private string BuildPartnerHtml()
        {
            StringBuilder sb = new StringBuilder();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                IHashObjectList list = dbHelper.Select("select * from partnerlink order by orderindex");
                foreach (IHashObject info in list)
                {
                    string linkPicUrl = (string)info["picurl"];
                    // Relative picture paths are resolved from the app root, so img/p.png becomes
                    // the absolute form of ~/img/p.png. http and https URLs are kept as given. A
                    // null picurl throws here.
                    if (!linkPicUrl.StartsWith("http://") && !linkPicUrl.StartsWith("https://"))
                        linkPicUrl = AppUtils.ConvertToAbsoluteUrl("~/" + linkPicUrl);

                    sb.AppendLine(string.Format("<a href='{0}' target='_blank'><img src='{1}' style='padding:2px;margin-right:5px;' alt='{2}'/></a>",
                        info["url"], linkPicUrl, info["name"]));
                }

            }


            return sb.ToString();
        }
    }
}

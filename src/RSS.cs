/*
 * Serves an RSS 2.0 feed as UTF-8 XML. Initialize writes the whole string from BuildRSSXml and
 * then ends the response. BuildRSSXml writes the channel header, then calls BuildItem four times
 * with one shared DbHelper. Each call appends up to five items: customer feedback, recommended
 * forum issues, and the update logs of product ids 1 and 2. Finally it closes the channel.
 */
using System.Text;
using System.Data;
using Carpa.Common;
using Carpa.Web.Script;

namespace MisaLio
{
    public class RSS : BinaryContent
    {
        public override void Initialize()
        {
            base.Initialize();

            this.Response.ContentType = "application/xml";
            this.Response.ContentEncoding = Encoding.UTF8;

            this.Response.Write(BuildRSSXml());

            this.End();
        }

        string BuildRSSXml()
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                sb.AppendLine("<rss version=\"2.0\">");
                sb.AppendLine("<channel>");
                sb.AppendLine("<title>网上管家婆</title>");
                sb.AppendLine("<link>http://www.onlinehome.example</link>");
                sb.AppendLine("<description></description>");

                // BuildItem reads exactly the keys id, title and pubdate, so each query aliases
                // its columns to those names.
                BuildItem(dbHelper, sb, "客户见证",
                    @"select id,title,addtime as pubdate 
                      from customerfeedbacks
                      where isdeleted=0 
                      order by adddatetime desc
                      limit 5", AppUtils.ConvertToAbsoluteUrl("~/Other/CustomerFeedbackDetail.gspx?Id={0}"));

                BuildItem(dbHelper, sb, "客户论坛",
                    @"select r.issueid as id,r.title,adddatetime as pubdate 
                                                      from issuerecommend r
                                                      left join issue i on r.issueid=i.id
                                                      order by orderindex
                                                      limit 5", AppUtils.ConvertToAbsoluteUrl("~/Forum/ShowThread.gspx?Id={0}"));

                // The concat puts a tag before the title for type 1 or 2 and nothing for other
                // types, then a space and the title. In the link template, & is written as &amp;
                // because BuildItem puts the link into XML text unescaped. The {0} placeholder
                // must survive ConvertToAbsoluteUrl so that BuildItem can fill in each row's id.
                BuildItem(dbHelper, sb, "G3升级日志",
                    @"select id,concat((case type when 1 then '[日志]' when 2 then '[计划]' else '' end), ' ', r.title) as title,datetime as pubdate 
                                                      from updatelog r
                                                      where productid=1
                                                      order by datetime desc
                                                      limit 5", AppUtils.ConvertToAbsoluteUrl("~/Other/UpgradeSchemeDetails.gspx?Id={0}&amp;productid=1"));

                BuildItem(dbHelper, sb, "G5升级日志",
                    @"select id,concat((case type when 1 then '[日志]' when 2 then '[计划]' else '' end), ' ', r.title) as title,datetime as pubdate 
                                                      from updatelog r
                                                      where productid=2
                                                      order by datetime desc
                                                      limit 5", AppUtils.ConvertToAbsoluteUrl("~/Other/UpgradeSchemeDetails.gspx?Id={0}&amp;productid=2"));


                sb.AppendLine("</channel>");
                sb.AppendLine("</rss>");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Runs the query and writes one item per row: a CDATA title, a link made by formatting the
        /// template with the row's id, the pubdate value in its default string form, and the
        /// category. An empty result adds nothing.
        /// </summary>
        static void BuildItem(DbHelper dbHelper, StringBuilder sb, string category, string itemSql, string itemLinkTemplate)
        {
            IHashObjectList queryData = dbHelper.Select(itemSql);

            foreach (IHashObject item in queryData)
            {
                sb.AppendLine("<item>");
                // CDATA lets titles contain characters such as < and & without escaping.
                sb.AppendLine(string.Format("<title><![CDATA[{0}]]></title>", item["title"]));


                string itemLink = string.Format(itemLinkTemplate, item["id"]);
                sb.AppendLine(string.Format("<link>{0}</link>", itemLink));
                sb.AppendLine(string.Format("<pubDate>{0}</pubDate>", item["pubdate"]));

                sb.AppendLine(string.Format("<category>{0}</category>", category));

                sb.AppendLine("</item>");
            }
        }

    }
}

using System.Data;
using System.Web;

using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Other
{
    /// <summary>
    /// Pager data source whose rows come from fixed in-code lists, not from a query. The connection
    /// string is only handed to the base class.
    /// </summary>
    public class VideoListDataSource : DbPagerDataSource<VideoListParam>
    {

        public VideoListDataSource(ulong productid)
            : base(AppUtils.ConnectionString)
        {
            this.queryParams.productid = productid;
        }

        protected override DataTable DoQuery(DbHelper dbHelper)
        {
            DataTable dt = new DataTable();
            DataColumn dc;
            dc = new DataColumn("title");
            dt.Columns.Add(dc);
            dc = new DataColumn("url");
            dt.Columns.Add(dc); 
            dc = new DataColumn("typename");
            dt.Columns.Add(dc); 
            // Only product ids 0 to 5 produce rows, and only id 0 fills typename. Any other id
            // returns the three-column table with no rows.
            switch (this.queryParams.productid)
            {
                case 0:
                    SetG3EshopVideoList(dt,true);
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    SetG3EshopVideoList(dt, false);
                    break;
            }
           
            return dt;
        }

        void SetG3EshopVideoList(DataTable dt, bool bShowTypeName)
        {
            string[] titles = {"1.注册网上管家婆","2.期初建账","3.录入业务单据","4.查账","5.注册网店"
                               ,"6.下载网店商品信息","7.网店销售处理","8.网店销售查询","9.网店发货（拣货）",
                            "10.网店发货（发货）","11.网店收款处理","12.网店业务统计"};

            string[] urls = { "1.flv", "2.flv", "3.flv", "4.flv", "5.flv",
                              "6.flv", "7.flv", "8.flv", "9.flv","10.flv",
                              "11.flv","12.flv"};

            // titles and urls are paired by index, so both arrays must keep the same length and
            // order.
            for (int i = 0; i < titles.Length; i++)
            {
                DataRow dr = dt.NewRow();
                dr["title"] = titles[i];
                // Every link carries productid=5, whichever id was queried. The separators are
                // written as &amp; entities.
                dr["url"] = "~/Other/VideoDetails.gspx?productid=5&amp;file=" + urls[i] + "&amp;title=" + dr["title"].ToString();
                if (bShowTypeName)
                    dr["typename"] = "G3网店版";
                dt.Rows.Add(dr);
            }
        }
    }
    
}

/*
 * Gives the suggestion page its breadcrumb. The home page and product page entries are linked. The
 * last entry, the current page, gets no URL because the URL array has only two items.
 */
using System.Web;
using System.Web.Security;
using Carpa.Common.Configuration;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Data;

namespace MisaLio.Product
{
    public partial class G3EShopSuggest : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pagePath"] = AppUtils.CreatePathObject(
                new string[] { "首页", "在线进销存G3网店版", "有奖征集建议" },
                new string[] { Context.ConvertUrl("~/Main.gspx"), Context.ConvertUrl("~/Product/G3EShop.gspx") }
                );


        }

    }
}

/*
 * Sets pagePath from two captions, a URL for the first caption only, and an empty third array, all
 * passed to AppUtils.CreatePathObject.
 */
using Carpa.Web.Script;

namespace MisaLio.Product
{
    public class AlipayAgreement : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(
                new string[] { "首页", "服务条款" },
                new string[] { Context.ConvertUrl("~/Main.gspx") },
                new string[0]);
        }
    }
}

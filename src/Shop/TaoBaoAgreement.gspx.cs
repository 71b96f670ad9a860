/*
 * Sets a two-level breadcrumb with Main.gspx as its only URL; the trailing comma in the array adds
 * no element.
 */
using Carpa.Web.Ajax;
using System.Web;
using Carpa.Web.Script;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Shop
{
    public class TaoBaoAgreement : Page
    {

        public override void Initialize()
        {
            base.Initialize();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "淘宝服务条款" }, new string[] { Context.ConvertUrl("~/Main.gspx"), });
        }
    }
}

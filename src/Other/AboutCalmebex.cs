/*
 * Company introduction page that only builds a two-level breadcrumb, home and then this page, with
 * a link on the home entry.
 */
using System;
using System.Web;

using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Other
{
    public class AboutCalmebex : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            this.Context["pagePath"] = AppUtils.CreatePathObject(new String[] { "首页", "公司简介" }, new String[]{Context.ConvertUrl("~/Main.gspx")});
        }
    }
}

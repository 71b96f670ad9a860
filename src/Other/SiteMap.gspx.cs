/*
 * Sets a breadcrumb and a chat snippet for the page. When AppUtils.Live800Enabled is true, the
 * snippet loads an external chat script whose inline function writes the generated button text
 * into a div. Otherwise the snippet is plain bold text.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Other
{
    public class SiteMap : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["live800Script"] = GetLive800Script();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "网站地图" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }
        string GetLive800Script()
        {
            if (AppUtils.Live800Enabled)
            {
                // The div id in this markup must match the id the inline script looks up with
                // getElementById, or the button text has nowhere to go.
                return
                    @"<div id='live141149' style='font-weight:bold;font-size:14px;'></div>
                    <script language='javascript' src='http://chat10.live800.com/live800/chatClient/textButton.js?jid=YOUR_LIVE800_JID&companyID=YOUR_LIVE800_COMPANY_ID&configID=141149&codeType=custom'></script><script id='write' language='javascript'>function writehtml(){var temptext=text_generate();document.getElementById('live141149').innerHTML=temptext;setTimeout('write.src',9000);}writehtml();</script>";
            }
            else
            {
                return "<b>在线咨询</b>";
            }
        }
    }
}

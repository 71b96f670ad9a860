/*
 * Online support panel that supplies two chat button snippets, one per support line, and a button
 * image. When AppUtils.Live800Enabled is true, each method returns markup that loads a remote
 * static chat button script and writes the button into its own div; otherwise it returns an image
 * tag for that line's offline picture.
 */
using Carpa.Web.Script;
using System;

namespace MisaLio.Other
{
    public class OnlineService : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["live800SaaSScript"] = GetLive800SaaSScript();
            Context["live800CrmScript"] = GetLive800CrmScript();
            Context["img"] = Context.ConvertUrl("~/images/btn_zxzx.gif");
        }

        private String GetLive800SaaSScript()
        {
            if (AppUtils.Live800Enabled)
            {
                // The div id and the configID must carry the same number, because the inline
                // script writes the generated button into the div with that id. The two methods
                // differ only in that number and in the fallback image.
                return @"<div id='live142674'></div>
                     <script language='javascript' src='http://chat10.live800.com/live800/chatClient/staticButton.js?jid=JID_PLACEHOLDER&companyID=COMPANY_ID_PLACEHOLDER&configID=142674&codeType=steady'></script><script id='write' language='javascript'>function writehtml(){var temptext=StaticIcon_generate();document.getElementById('live142674').innerHTML=temptext;setTimeout('write.src',9000);} try {writehtml();} catch(e) {}</script>";
            }
            else
            {
                // When chat is disabled, an image tag with the app-relative path resolved to a URL
                // is returned.
                return String.Format("<image src='{0}'/>", Context.ConvertUrl("~/images/saaslogout.gif"));
            }
        }

        private String GetLive800CrmScript()
        {
            if (AppUtils.Live800Enabled)
            {
                return @"<div id='live164313'></div>
                     <script language='javascript' src='http://chat10.live800.com/live800/chatClient/staticButton.js?jid=JID_PLACEHOLDER&companyID=COMPANY_ID_PLACEHOLDER&configID=164313&codeType=steady'></script><script id='write' language='javascript'>function writehtml(){var temptext=StaticIcon_generate();document.getElementById('live164313').innerHTML=temptext;setTimeout('write.src',9000);} try {writehtml();} catch(e) {}</script>";
            }
            else
            {
                return String.Format("<image src='{0}'/>", Context.ConvertUrl("~/images/crmlogout.gif"));
            }
        }
    }
}

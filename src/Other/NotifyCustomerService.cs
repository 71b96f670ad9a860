/*
 * Page that puts an HTML snippet for contacting customer service into Context["live800Script"].
 * The run parameter, converted to an integer, picks the snippet. When AppUtils.Live800Enabled is
 * set, 1 and 2 each give a chat-button script with its own configuration id. Every other case
 * falls back to a static image tag.
 */
using System;
using Carpa.Web.Ajax;


namespace MisaLio.Other
{
	public class NotifyCustomerService : Carpa.Web.Script.Page
	{
        public override void Initialize()
        {
            base.Initialize();
            // Convert.ToInt32 throws on text that is not a number, so the run parameter must be
            // numeric.
            int index = Convert.ToInt32(Context.RunParams);
            Context["live800Script"] = GetLive800Script(index);
        }

        private string GetLive800Script(int index)
        {
            if (AppUtils.Live800Enabled)
            {
                if (index == 1)
                {
                    return @"<div id='live145178'></div>
                     <script language='javascript' src='http://chat10.live800.com/live800/chatClient/staticButton.js?jid=YOUR_JID&companyID=YOUR_COMPANY_ID&configID=145178&codeType=steady'></script><script id='write' language='javascript'>function writehtml(){var temptext=StaticIcon_generate();document.getElementById('live145178').innerHTML=temptext;setTimeout('write.src',9000);}writehtml();</script>";
                }
                else if (index == 2)
                {
                    return @"<div id='live146628'></div>
                     <script language='javascript' src='http://chat10.live800.com/live800/chatClient/staticButton.js?jid=YOUR_JID&companyID=YOUR_COMPANY_ID&configID=146628&codeType=steady'></script><script id='write' language='javascript'>function writehtml(){var temptext=StaticIcon_generate();document.getElementById('live146628').innerHTML=temptext;setTimeout('write.src',9000);}writehtml();</script>";
                }
            }
            // The image path goes through ConvertUrl so that the "~/" prefix becomes a real site
            // path.
            return String.Format("<image src='{0}'/>", Context.ConvertUrl("~/images/notifyCustomerService.gif"));
        }

    }
}

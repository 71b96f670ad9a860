/*
 * Builds the URL of a static quick-start HTML document, appending the optional Pos request
 * parameter as a fragment, so Pos=step2 yields QuickStart.htm#step2.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    public class QuickStart : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            string pos = RequestParams["Pos"];
            string url = Context.ConvertUrl("~/OtherPub/QuickStart.htm");
            if (!string.IsNullOrEmpty(pos)) url = url + "#" + pos;
            Context["DocUrl"] = url;
        }
    }
}

/*
 * About-us page that passes the ad picture and ad link settings from appSettings to the template
 * unparsed; a missing key yields null.
 */
using Carpa.Web.Script;
using System.Configuration;

namespace MisaLio.Other
{
    public class AboutUs : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["aboutusPics"] = ConfigurationManager.AppSettings["AboutUsPageAdPics"];
            Context["aboutLinks"] = ConfigurationManager.AppSettings["AboutUsPageAdLinks"];
        }
    }
}

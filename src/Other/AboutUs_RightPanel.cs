/*
 * Right panel page whose code-behind only runs base initialization.
 */
using Carpa.Web.Script;
using System.Web;

namespace MisaLio.Other
{
    public class AboutUs_RightPanel : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

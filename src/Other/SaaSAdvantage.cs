/*
 * Page whose code-behind only runs base initialization.
 */
namespace MisaLio.Other
{
    public class SaaSAdvantage : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
           
        }
    }
}

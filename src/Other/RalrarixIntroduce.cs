/*
 * Page with no setup of its own beyond the base initialization.
 */
namespace MisaLio.Other
{
    public class RalrarixIntroduce : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

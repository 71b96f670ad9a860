/*
 * A page whose setup is only the base initialization, nothing more.
 */
namespace MisaLio.Tags
{
    using Carpa.Web.Ajax;
    using Carpa.Web.Script;

    public class InsertImage : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

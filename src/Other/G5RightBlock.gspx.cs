/*
 * A page whose setup is only the base initialization, nothing more.
 */
namespace MisaLio.Other
{
    using Carpa.Web.Ajax;
    using Carpa.Web.Script;

    public class G5RightBlock : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

/*
 * A page that does nothing beyond the base class's initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class EShop0RightBlock : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

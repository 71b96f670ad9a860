/*
 * A page that does nothing beyond the base class's initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class G3RightBlock : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

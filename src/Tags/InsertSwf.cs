/*
 * Serves a page with no setup of its own beyond the base initialization.
 */
using Carpa.Web.Script;
using Carpa.Common;
using Carpa.Web.Script.Content;

namespace MisaLio.Tags
{
    public partial class InsertSwf : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

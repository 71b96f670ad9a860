/*
 * Code-behind whose Initialize only runs the base page setup.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Other
{
    public class CustomerPanel : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

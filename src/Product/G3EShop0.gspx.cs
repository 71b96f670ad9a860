/*
 * Code-behind whose Initialize only runs the base page setup.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;

namespace MisaLio.Product
{
    public class G3EShop0 : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

/*
 * Page for selecting goods; it adds nothing beyond the base page's initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Shop
{
	public class SelectGoods : Page
	{
    public override void Initialize()
    {
      base.Initialize();
    }

	}
}

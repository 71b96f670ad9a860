/*
 * A page with no server-side logic beyond the base initialization.
 */
using Carpa.Web.Script;


namespace MisaLio.Other
{
	public class G3EShopRightBlock : Page
	{
		public override void Initialize()
		{
			base.Initialize();
		}
	}
}

/*
 * A page that does nothing beyond the base initialization.
 */
using Carpa.Web.Script;


namespace MisaLio.Other
{
	public class ProductAdvantage : Page
	{
		public override void Initialize()
		{
			base.Initialize();
		}
	}
}

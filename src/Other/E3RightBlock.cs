/*
 * Page that only runs the base initialization and puts nothing into its context.
 */
using Carpa.Web.Script;
using Carpa.Web.Script.UI;
using Carpa.Common;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    public class E3RightBlock : Carpa.Web.Script.Page
	{
		// init block
		public override void Initialize()
		{
            base.Initialize();

        }
    }
}

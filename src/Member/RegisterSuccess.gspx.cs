/*
 * A page whose setup is only the base initialization, nothing more.
 */
namespace MisaLio.Member
{
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;

	public class RegisterSuccess : Page
	{
        public override void Initialize()
        {
            base.Initialize();
        }
	}
}

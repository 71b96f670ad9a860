/*
 * Gives the page a redirect target: the forum board list URL, resolved from its app-relative path.
 */
using Carpa.Web.Script;

namespace MisaLio.Member
{
    public partial class RegisterAgreement : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            this.Context["redirectUrl"] = Context.ConvertUrl("~/Forum/BoardList.gspx");
        }
    }
}

/*
 * Login-guarded page that binds its grid to a MemberRecommendsPagerSource using the configured
 * connection string.
 */
using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Member
{
    [NeedLogin()]
    public class MemberRecommends : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["dataSource"] = new MemberRecommendsPagerSource(AppUtils.ConnectionString);
        }
    }
}

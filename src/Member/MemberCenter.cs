/*
 * Login-guarded member home page that puts the logged-in user's name and two referral URLs, both
 * built by MemberCenterHelper from the user's id, into the template context.
 */
using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Member
{
    [NeedLogin()]
    public class MemberCenter : Page
    {
        #region Fields

        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();

            Context["memberName"] = AppUtils.LoginUserName;
            Context["htmlRefUrl"] = MemberCenterHelper.BuildHtmlRefUrl(AppUtils.LoginUserId);
            Context["refUrl"] = MemberCenterHelper.BuildRefUrl(AppUtils.LoginUserId);
        }
        #endregion
    }
}

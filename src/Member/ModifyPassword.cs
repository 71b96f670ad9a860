/*
 * Password-change page that requires login: Initialize exposes the forum name to the template, and
 * the ChangePassword web method passes both passwords to MemberHelper on a database helper
 * disposed when the call ends.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using MisaLio.Forum;

namespace MisaLio.Member
{
    [NeedLogin]
    public class ModifyPassword : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["ForumName"] = ForumHelper.ForumName;
        }
        [WebMethod]
        public void ChangePassword(string newPassword, string oldPassword)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                MemberHelper.ModifyPassword(dbHelper, newPassword, oldPassword);
            }
        }
    }
}

/*
 * Registration page: Initialize gives the template the board-list URL to go to afterwards, and the
 * RegisterMember web method hands the submitted field dictionary unchanged to
 * MemberHelper.RegisterMember on a fresh database helper disposed on return.
 */
using System.Collections.Generic;
using MisaLio.Forum;
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.Member
{
    public class Register : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["redirectUrl"] = Context.ConvertUrl("~/Forum/BoardList.gspx");
        }
        [WebMethod]
        public void RegisterMember(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                MemberHelper.RegisterMember(dbHelper,data);
            }
        }
    }
}

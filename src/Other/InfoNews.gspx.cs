/*
 * Notice list page. Initialization sets the breadcrumb, requires a logged-in user, tells the
 * template whether that user is a manager, and binds a paged data source. A web method deletes one
 * notice by its id through EditInfoNewsHelper.
 */
using Carpa.Web.Script;
using Carpa.Web.Script.Content;

using Carpa.Web.Ajax;

namespace MisaLio.Other
{
	public class InfoNews : Page
	{
		public override void Initialize()
		{
			base.Initialize();
            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "管家婆公告" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
            MisaLio.Member.MemberHelper.CheckLoginInfo();
            Context["isManager"] = AppUtils.LoginUserIsManager;
            Context["list"] = new InfoNewsDataSource();
        }

        [WebMethod]
        public void DeleteInfoNews(ulong id)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                EditInfoNewsHelper editInfoNewsHelper = new EditInfoNewsHelper();
                editInfoNewsHelper.DeleteInfoNews(dbHelper, id);
            }
        }
	}

    /// <summary>
    /// Pages over the notices that are not flagged as deleted, newest first. The pager works from
    /// the select clause set in DoPrepare.
    /// </summary>
    public class InfoNewsDataSource : SqlPagerDataSource
    {
        public InfoNewsDataSource()
            : base(AppUtils.ConnectionString)
        {
        }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            pagerParams.SelectClause = "select id, content,title,adddatetime from infonews where isdeleted=0 order by adddatetime desc";
        }
    }
}

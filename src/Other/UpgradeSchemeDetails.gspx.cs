/*
 * Shows one upgrade log entry by loading the updatelog row named by the Id request value and
 * putting its title and the row itself into Context. The productid request value picks the
 * breadcrumb and product name for products 1 to 5; any other number sets neither. A missing Id
 * sends the browser to the upgrade scheme list.
 */
namespace MisaLio.Other
{
	using Carpa.Web.Ajax;
	using Carpa.Web.Script;

	public class UpgradeSchemeDetails : Page
	{
        public override void Initialize()
        {
            base.Initialize();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                if (Request["Id"] == null) Context.Response.Redirect("~/Forum/UpgradeScheme.gspx");
                // The Id is passed as text to the helper, which binds it as a parameter.
                string Id = Request["Id"].ToString();
                
                IHashObject upgrade = new UpgradeSchemeDetailsHelper(dbHelper).QueryUpgrade(Id);
                // A null row is handed to AssertNotNull with the not-found message before any of
                // its fields are read.
                AppUtils.AssertNotNull(upgrade, "找不到记录！");
                // Convert.ToUInt64 turns a missing productid into 0, which falls to the default
                // case; non-numeric text throws a FormatException.
                ulong productid = System.Convert.ToUInt64(Request["productid"]);
                switch (productid)
                {
                    case 1:
                        // Breadcrumb titles pair with URLs by position: home, the product page,
                        // and an empty URL for the current log page.
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G3", "升级日志" }
                            , new string[] {
                            Context.ConvertUrl("~/Main.gspx"),
                            Context.ConvertUrl("~/Product/G3.gspx"),
                            "" }
                            , new string[0]);
                        Context["productname"] = "在线进销存G3";
                        break;

                    case 2:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G5", "升级日志" }
                            , new string[] {
                            Context.ConvertUrl("~/Main.gspx"),
                            Context.ConvertUrl("~/Product/G5.gspx"),
                            "" }
                            , new string[0]);
                        Context["productname"] = "在线进销存G5";
                        break;
                    case 3:
                        // Product 3 has a fourth breadcrumb level, so it gets four titles and four
                        // URLs, two of them empty.
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线CRM E3", "升级日志", "正文" }
                           , new string[] {
                           Context.ConvertUrl("~/Main.gspx"),
                           Context.ConvertUrl("~/Product/CrmE3.gspx"),
                           "",
                           "" }
                           , new string[0]);
                        Context["productname"] = "在线CRM E3";
                        break;
                    case 4:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线CRM E5", "升级日志" }
                           , new string[] {
                           Context.ConvertUrl("~/Main.gspx"),
                           Context.ConvertUrl("~/Product/CrmE5.gspx"),
                           "" }
                           , new string[0]);
                        Context["productname"] = "在线CRM E5";
                        break;
                    case 5:
                        Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "在线进销存G3网店版", "升级日志" }
                           , new string[] {
                           Context.ConvertUrl("~/Main.gspx"),
                           Context.ConvertUrl("~/Product/G3EShop.gspx"),
                           "" }
                           , new string[0]);
                        Context["productname"] = "在线进销存G3网店版";
                        break;
                    // Unknown products leave pagePath and productname unset.
                    default:
                        break;
                }
                Context["title"] = upgrade["title"];
                Context["upgrade"] = upgrade;
                
            }
        }
	}
}

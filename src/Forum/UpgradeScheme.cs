/*
 * Shows the three newest updatelog entries of type 2 with their titles shortened. The page creates
 * a DbHelper, lets UpgradeSchemeHelper run the query on it, and disposes it once the list is
 * built.
 */
using Carpa.Web.Script;

namespace MisaLio.Forum
{
    public class UpgradeScheme : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Context["list"] = new UpgradeSchemeHelper(dbHelper).QueryUpgrade();
            }
        }
    }

    public class UpgradeSchemeHelper
    {
        private DbHelper dbHelper = null;
        public UpgradeSchemeHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        public IHashObjectList QueryUpgrade()
        {
            IHashObjectList result = dbHelper.Select("select id,title from updatelog where type=2  order by datetime desc limit 3");
            foreach (HashObject item in result)
            {
                // Each title is passed through AppUtils.GetShortString with a length argument of
                // 18 before it reaches the page.
                item["title"] = AppUtils.GetShortString(item["title"].ToString(), 18);
            }
            return result;
        }
    }

}

/*
 * Runs upgrade log queries on a DbHelper owned by the caller, which keeps it open and disposes it.
 * QueryUpgrade binds the id as @id and selects one updatelog row.
 */
namespace MisaLio.Other
{
	using System.Web;
	using Carpa.Web.Script;

	public class UpgradeSchemeDetailsHelper
    {
        private DbHelper dbHelper;

        public UpgradeSchemeDetailsHelper(DbHelper dbHelper)
        {
            this.dbHelper = dbHelper;
        }

        /// <summary>
        /// 查询升级日志的详细内容
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IHashObject QueryUpgrade(string id) 
        {
            dbHelper.AddParameter("@id", id);
            return dbHelper.SelectSingleRow("select * from updatelog where id=@id");
        }
    }
}

/*
 * Lists trade types and the manager flag for the page, and exposes a web method that deletes one
 * trade type by id through TradeTypeHelper with a fresh DbHelper.
 */
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    /// <summary>
    /// TradeTypeList 的摘要说明
    /// </summary>
    public class TradeTypeList : Page
    {

        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {

                Context["list"] = TradeTypeHelper.QueryTradeTypes(dbHelper);
                Context["isManager"] = AppUtils.LoginUserIsManager;
            }
            
            
        }

        [WebMethod]
        public void DeleteTradeType(ulong id)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                TradeTypeHelper.DeleteTradeType(dbHelper, id);
            }
        }
    }
}

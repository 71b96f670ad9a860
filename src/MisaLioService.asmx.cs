/*
 * Verifies a user's name and password for web service callers. The call must carry an MD5
 * signature over the name, password and the shared key, and that signature is checked before any
 * database work. The method returns nothing, so a rejected call is signalled by an exception.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Carpa.Web.Script;
using Carpa.Common;
using MisaLio.Member;
using MisaLio.Shop;

namespace MisaLio
{
    /// <summary>
    /// MisaLioService 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://www.alreto.com.cn/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class MisaLioService : System.Web.Services.WebService
    {
        const string signKey = "YOUR_SIGN_KEY";

        [WebMethod]
        public void CheckUser(string userName, string password, string signText)
        {
            // The signed text is the user name followed directly by the password, so the caller
            // must join them in the same order, with no separator.
            CheckSignText(userName + password, signText);

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                MemberHelper.ReadAndCheckUser(dbHelper, userName, password, false);
            }
        }

        private void CheckSignText(string text, string signText)
        {
            string md5 = StringUtils.MD5(text + signKey);
            if (md5 != signText)
                throw new Exception("非法的方法调用！");
        }
    }
}

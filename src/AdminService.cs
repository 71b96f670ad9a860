/*
 * Exposes one AJAX web method that reports the current and the highest online user counts from
 * OnlineUserManager as a short Chinese status string.
 */
using System;
using System.Web;
using Carpa.Web;
using Carpa.Web.Ajax;
using Carpa.Web.Common;

namespace MisaLio
{
    [WebService]
    public class AdminService : Carpa.Web.Ajax.WebService
    {
        #region Methods

        [WebMethod]
        public String GetServerStatus()
        {
            return "在线 " + OnlineUserManager.OnlineUser + "，最高 " + OnlineUserManager.MaxOnlineUser;
        }

        #endregion
    }
}

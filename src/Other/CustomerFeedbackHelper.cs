/*
 * Reads and writes rows of the customerfeedbacks table. The static lookup takes no role check,
 * while each instance write first checks that the logged-in user is a manager and throws
 * otherwise. Deleting only sets isdeleted, and the lookup skips rows flagged that way.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Other
{
    class CustomerFeedbackHelper
    {
        public static IHashObject QueryCustomerFeedback(DbHelper dbHelper, ulong id)
        {
            dbHelper.AddParameter("@id", id);
            // The trade type's name is joined in as tradetype, and the first matching row is
            // returned.
            return dbHelper.SelectFirstRow("select a.*,b.name tradetype from customerfeedbacks a left join tradetype b on a.customertradetypeid=b.id where a.isdeleted=0 and a.id=@id");
        }

        private void CheckIsManager()
        {
            if (!AppUtils.LoginUserIsManager)
            {
                throw new Exception("只有管理员才能编辑!");
            }
        }
        public IDictionary<String, Object> NewCustomerFeedback(DbHelper dbHelper, IDictionary<String, Object> data)
        {
            CheckIsManager();
            // The caller's dictionary gets the new id, the adding user and the add time, and is
            // also the return value; Add throws if any of these keys is already present.
            data.Add("id", DbHelper.NewCuid());
            data.Add("adduserid", AppUtils.LoginUserId);
            data.Add("adddatetime", DateTime.Now);
            dbHelper.Insert("customerfeedbacks", data);

            return data;
        }

        public IDictionary<String, Object> EditCustomerFeedback(DbHelper dbHelper, UInt64 id, IDictionary<String, Object> data)
        {
            CheckIsManager();
            // tradetype is the joined display column, not a table column, so it is removed before
            // the update, which finds the row by the id key inside data.
            data.Remove("tradetype");
            dbHelper.Update("customerfeedbacks", "id", data);
            return data;
        }
        public void DeleteCustomerFeedback(DbHelper dbHelper, UInt64 id)
        {
            CheckIsManager();
            IHashObject data = new HashObject();
            data.Add("id", id);
            data.Add("isdeleted", true);
            dbHelper.Update("customerfeedbacks", "id", data);

        }

    }
}

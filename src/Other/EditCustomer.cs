/*
 * Customer add-and-edit page, plus the helper that reads and writes the customer table. Initialize
 * reads Mode. For "Edit" it loads the customer named by Id or stops with an error; in any other
 * mode it supplies an empty object. The two web methods open a DbHelper and pass the client's
 * dictionary to the helper, whose write methods first call CheckIsManagerEditor.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using System.Collections.Generic;

namespace MisaLio.Other
{
    //EditCustomer
	public class EditCustomer : Carpa.Web.Script.Page
	{
        public override void Initialize()
        {
            base.Initialize();
            Context["isManager"] = AppUtils.LoginUserIsManager;
            string mode = RequestParams["Mode"];
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Context["tradeType"] = TradeTypeHelper.QueryTradeTypes(dbHelper);
                if (mode == "Edit")
                {
                    // A zero id and a query that finds no row both stop with the same message;
                    // deleted customers count as not found because the query filters on isdeleted.
                    UInt64 id = DbHelper.ParseCuid(RequestParams["Id"]);
                    AppUtils.AssertNotZero(id, "找不到客户信息！");
                    IHashObject customer = EditCustomerHelper.QueryCustomer(dbHelper, id);
                    AppUtils.AssertNotNull(customer, "找不到客户信息！");
                    Context["customer"] = customer;
                }
                else
                {
                    Context["customer"] = new HashObject();
                }
            }
        }

        [Carpa.Web.Ajax.WebMethodAttribute]
        public IDictionary<string, object> AddCustomer(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return EditCustomerHelper.AddCustomer(dbHelper, data);
            }
        }

        [Carpa.Web.Ajax.WebMethodAttribute]
        public IDictionary<string, object> ModifyCustomer(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return EditCustomerHelper.EditCustomer(dbHelper, data);
            }
        }
    }
    public class EditCustomerHelper
    {
        /// <summary>
        /// Deletes softly: the row stays and only isdeleted is set, which QueryCustomer's filter
        /// then hides.
        /// </summary>
        public static void DeleteCustomer(DbHelper dbHelper, UInt64 id)
        {
            AppUtils.CheckIsManagerEditor();
            IHashObject data = new HashObject();
            data.Add("id", id);
            data.Add("isdeleted", true);
            dbHelper.Update("customer", "id", data);
        }
        /// <summary>
        /// Adds the new id and the time to the caller's dictionary and returns it, so the client
        /// receives the assigned id; Add throws if data already holds either key.
        /// </summary>
        public static IDictionary<string, object> AddCustomer(DbHelper dbHelper, IDictionary<string, object> data)
        {
            AppUtils.CheckIsManagerEditor();
            data.Add("id", DbHelper.NewCuid());
            data.Add("adddatetime", DateTime.Now);
            dbHelper.Insert("customer", data);
            return data;
        }

        /// <summary>
        /// Drops "tradetype" because QueryCustomer fills that key with the name from the joined
        /// tradetype table, not from a customer column.
        /// </summary>
        public static IDictionary<string, object> EditCustomer(DbHelper dbHelper, IDictionary<string, object> data)
        {
            AppUtils.CheckIsManagerEditor();
            data.Remove("tradetype");
            dbHelper.Update("customer", "id", data);
            return data;
        }
        public static IHashObject QueryCustomer(DbHelper dbHelper, ulong id)
        {
            dbHelper.AddParameter("@id", id);
            return dbHelper.SelectFirstRow("select a.*, b.name tradetype from customer a left join tradetype b on a.tradetypeid=b.id where a.id=@id and a.isdeleted=0");
        }
    }
}

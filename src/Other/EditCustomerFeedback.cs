/*
 * Backs the customer feedback edit page. Initialize loads the customer and trade type lists, the
 * manager flag, and either the record to edit or an empty HashObject for a new one. Two web
 * methods pass create and update straight to a new CustomerFeedbackHelper, each with its own
 * DbHelper.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.Other
{
    /// <summary>
    /// EditCustomerFeedback 的摘要说明
    /// </summary>
    public class EditCustomerFeedback : Page
    {

        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            Context["isManager"] = AppUtils.LoginUserIsManager;

            string mode = RequestParams["Mode"];
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {

                Context["customers"] = OtherHelper.QueryCustomers(dbHelper);
                Context["tradeType"] = TradeTypeHelper.QueryTradeTypes(dbHelper);
                // Any Mode other than exactly "Edit", including none, opens a blank form.
                if (mode == "Edit")
                {
                    ulong id = DbHelper.ParseCuid(RequestParams["Id"]);
                    // An Id that parses to 0 stops the page with an error before any lookup.
                    if (id == 0)
                    {
                        throw new Exception("找不到记录！");
                    }

                    IHashObject customerfeedback = CustomerFeedbackHelper.QueryCustomerFeedback(dbHelper, id);

                    Context["customerFeedback"] = customerfeedback;
                    

                }
                else
                {
                    Context["customerFeedback"] = new HashObject();
                }
            }
        }


        /// <summary>
        /// The helper's result is returned as is; the DbHelper is disposed after the call returns.
        /// </summary>
        [WebMethod]
        public IDictionary<string, object> NewCustomerFeedback(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return new CustomerFeedbackHelper().NewCustomerFeedback(dbHelper, data);
            }

        }

        

        [WebMethod]
        public IDictionary<string, object> ModifyCustomerFeedback(ulong id, IDictionary<string, object> data)
        {

            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return new CustomerFeedbackHelper().EditCustomerFeedback(dbHelper, id, data);
            }
        }

    }
}

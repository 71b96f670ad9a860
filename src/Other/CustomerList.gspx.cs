/*
 * Lists customers one trade type at a time. Initialize requires a login, loads the trade types and
 * takes the first one's id as the filter, or 0 when there are none. It colours that tab white and
 * the others dark, then passes the filter to CustomerDataSource, which pages through non-deleted
 * customers of that type. Rows alternate a gray cell class, and DeleteCustomer hands removal to
 * EditCustomerHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;
using Carpa.Web.Script.Content;

namespace MisaLio.Other
{
    public class CustomerList : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Member.MemberHelper.CheckLoginInfo();
            this.Context["isManager"] = AppUtils.LoginUserIsManager;
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                var tradeTypes = OtherHelper.QueryTradeTypes(dbHelper);
                CustomerQueryParams queryParams = new CustomerQueryParams();
                // With an empty trade-type list the id stays 0, so the data source then queries
                // trade type 0.
                queryParams.tradetypeid = tradeTypes.Count > 0 ? DbHelper.ParseCuid(tradeTypes[0]["id"]) : 0;
                foreach (var i in tradeTypes)
                {
                    // The raw id, unboxed as ulong, is compared with the chosen id: the chosen tab
                    // (the first one) gets "white" and every other tab gets "#752600".
                    i["color"] = (ulong)i["id"] == queryParams.tradetypeid ? "white" : "#752600";
                }
                this.Context["tradeType"] = tradeTypes;
                this.Context["tradeTypeId"] = queryParams.tradetypeid;
                this.Context["list"] = new CustomerDataSource(queryParams);
            }
        }

        private void DoServerRowRendering(object sender, RowRenderingEventArgs e)
        {
            IDictionary<String, object> data = (IDictionary<String, object>)e.RowData;
            // Even row indexes (0, 2, 4...) get GridGrayCell and odd ones an empty class, which
            // produces striped rows.
            if (e.RowIndex % 2 == 0)
            {
                data["GridCellClass"] = "GridGrayCell";
            }
            else
            {
                // The empty string is set explicitly so the key exists on every row.
                data["GridCellClass"] = "";
            }
        }

        [WebMethod]
        public void DeleteCustomer(ulong id)
        {
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                EditCustomerHelper.DeleteCustomer(dbHelper, id);
            }
        }
    }

    /// <summary>
    /// Carries the trade-type filter from the page into the data source.
    /// </summary>
    public class CustomerQueryParams
    {
        public ulong tradetypeid;
    }

    public class CustomerDataSource : SqlPagerDataSource<CustomerQueryParams>
    {
        public CustomerDataSource(CustomerQueryParams queryParams)
            : base(AppUtils.ConnectionString)
        {
            this.queryParams = queryParams;
        }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            dbHelper.AddParameter("@tradetypeid", queryParams.tradetypeid);
            // Because the where clause tests b.id, customers with no matching trade type drop out
            // despite the left join.
            pagerParams.SelectClause = "select a.*, b.name tradetype from customer a left join tradetype b on a.tradetypeid=b.id where a.isdeleted=0 and b.id=@tradetypeid";
        }
    }
}

/*
 * Serves a page that adds or edits trade types. In Edit mode, Initialize rejects a zero id and a
 * missing or deleted row, then exposes the row as Context["tradeType"]; otherwise it supplies an
 * empty HashObject. The web methods delegate to static TradeTypeHelper methods, and each write
 * passes the manager-editor check first. Deletion is a flag update, and QueryTradeTypes lists only
 * rows whose isdeleted is 0.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;

namespace MisaLio.Other
{
    public partial class EditTradeType : Page
    {

        public override void Initialize()
        {
            base.Initialize();

            if (RequestParams["Mode"] == "Edit")
            {
                // Two different failures share one message: an id that parses to 0, and an id with
                // no matching non-deleted row.
                ulong id = DbHelper.ParseCuid(RequestParams["Id"]);

                if (id == 0)
                {
                    throw new Exception("找不到记录！");
                }
                using (DbHelper dbHelper = AppUtils.CreateDbHelper())
                {
                    dbHelper.AddParameter("@id", id);
                    IHashObject tradeType = dbHelper.SelectFirstRow("select * from tradetype where id=@id and isdeleted=0");

                    if (tradeType == null)
                    {
                        throw new Exception("找不到记录！");
                    }
                    Context["tradeType"] = tradeType;
                }
            }
            else
                Context["tradeType"] = new HashObject();


        }

        [WebMethod]
        public IDictionary<string, object> AddTradeType(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return TradeTypeHelper.AddTradeType(dbHelper, data);
            }
        }
        [WebMethod]
        public IDictionary<string, object> ModifyTradeType(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return TradeTypeHelper.EditTradeType(dbHelper, data);
            }
        }

    }

    public class TradeTypeHelper
    {
        public TradeTypeHelper()
        {

        }

        public static IDictionary<string, object> AddTradeType(DbHelper dbHelper, IDictionary<string, object> data)
        {
            AppUtils.CheckIsManagerEditor();
            // The key is generated on the server and added to data, so the returned dictionary
            // tells the client the new row's id.
            data.Add("id", DbHelper.NewCuid());
            dbHelper.Insert("tradetype", data);
            return data;
        }

        public static IDictionary<string, object> EditTradeType(DbHelper dbHelper, IDictionary<string, object> data)
        {
            AppUtils.CheckIsManagerEditor();
            // Update matches on the id column, so data must carry an existing id. Its other keys
            // are written as column values.
            dbHelper.Update("tradetype", "id", data);
            return data;
        }
        public static void DeleteTradeType(DbHelper dbHelper, ulong id)
        {
            AppUtils.CheckIsManagerEditor();
            IHashObject data = new HashObject();
            data.Add("id", id);
            // Marks the row as deleted instead of removing it. After this, Initialize's lookup and
            // QueryTradeTypes no longer return it.
            data.Add("isdeleted", true);
            dbHelper.Update("tradetype", "id", data);
        }

        public static IHashObjectList QueryTradeTypes(DbHelper dbHelper)
        {
            return dbHelper.Select("select * from tradetype where isdeleted=0");

        }
    }
}

/*
 * Serves a page that creates or edits info news records. Initialize requires a logged-in user. In
 * Edit mode it loads the non-deleted record by Id into Context["infoNews"]; otherwise it supplies
 * an empty HashObject. The two web methods open a DbHelper and pass the posted dictionary to
 * EditInfoNewsHelper. Each write in EditInfoNewsHelper runs the manager-editor check first.
 * Deletion only sets isdeleted, so QueryInfoNews stops returning the row.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using MisaLio.Member;

namespace MisaLio.Other
{
    public partial class EditInfoNews : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            string mode = RequestParams["Mode"];

            MemberHelper.CheckLoginInfo();

            if (mode == "Edit")
            {
                // A parsed id of 0 counts as "not found" and stops the page with an exception
                // before any query runs.
                ulong id = DbHelper.ParseCuid(RequestParams["Id"]);
                if (id == 0)
                {
                    throw new Exception("找不到该资讯！");
                }

                using (DbHelper dbHelper = AppUtils.CreateDbHelper())
                {
                    IHashObject infoNews = EditInfoNewsHelper.QueryInfoNews(dbHelper, id);
                    Context["infoNews"] = infoNews;
                }
            }
            else
                Context["infoNews"] = new HashObject();
        }
        [WebMethod]
        public IDictionary<string, object> NewInfoNews(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return new EditInfoNewsHelper().NewInfoNews(dbHelper, data);
            }
        }
        [WebMethod]
        public IDictionary<string, object> ModifyInfoNews(IDictionary<string, object> data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                return new EditInfoNewsHelper().EditInfoNews(dbHelper, data);
            }
        }

    }

    public class EditInfoNewsHelper
    {
        public static IHashObject QueryInfoNews(DbHelper dbHelper, ulong id)
        {
            dbHelper.AddParameter("@id", id);
            return dbHelper.SelectFirstRow("select * from infonews where isdeleted=0 and id=@id");
        }

        /// <summary>
        /// 新增资讯
        /// </summary>
        /// <param name="data">资讯信息</param>
        /// <returns></returns>
        public IDictionary<string,object> NewInfoNews(DbHelper dbHelper, IDictionary<String, object> data)
        {
            AppUtils.CheckIsManagerEditor();

            // Add, unlike the indexer used in EditInfoNews, fails if the posted data already
            // carries id, adduserid or adddatetime. The returned dictionary includes the new id.
            data.Add("id", DbHelper.NewCuid());
            data.Add("adduserid", AppUtils.LoginUserId);
            data.Add("adddatetime", DateTime.Now);
            dbHelper.Insert("infonews", data);
            return data;
        }
        public IDictionary<string, object> EditInfoNews(DbHelper dbHelper, IDictionary<String, object> data)
        {
            AppUtils.CheckIsManagerEditor();
            // Editing overwrites adduserid and adddatetime with the current user and time, so the
            // row records the last editor rather than the creator. Update matches on id, so the
            // posted data must contain the row's id.
            data["adduserid"] = AppUtils.LoginUserId;
            data["adddatetime"] = DateTime.Now;
            dbHelper.Update("infonews", "id", data);
            return data;
        }
        public void DeleteInfoNews(DbHelper dbHelper, ulong Id)
        {
            AppUtils.CheckIsManagerEditor();
            IHashObject data = new HashObject();
            data.Add("id", Id);
            // Only the isdeleted flag is written. The row stays in the table, but QueryInfoNews
            // filters it out.
            data.Add("isdeleted", 1);
            dbHelper.Update("infonews", "id", data);
        }

    }
}

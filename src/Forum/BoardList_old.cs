/*
 * Builds the forum board index page. Initialize puts the forum name and a tracking script into the
 * page context. If the request carries a "P" value, it logs the user in from it and redirects. It
 * then has BoardHelper load each classified row, with its ordered boards attached, into
 * Context["list"]. DoRowRendering adds link fields to each rendered board row. BoardHelper works
 * through the page's DbHelper and ScriptContext, and each of its queries uses only the parameters
 * added just before it.
 */
using System;
using System.Collections.Generic;
using Carpa.Common;
using Carpa.Web.Script;
using Carpa.Data;
using Carpa.Web.Script.Content;
using System.Data;

namespace MisaLio.Forum
{
    public partial class BoardList_old : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["ForumName"] = ForumHelper.ForumName;
            Context["x51laScript"] = AppUtils.Get51laScript(true);


            // The DbHelper is disposed when this block ends, so the BoardHelper built on it must
            // not be used outside the block.
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                BoardHelper helper = new BoardHelper(dbHelper, this.Context);

                string Param = Request["P"];

                // A missing or empty P skips auto-login. A P that decrypts without both UserName
                // and Password makes AutoLogin throw before the redirect is reached.
                if (!String.IsNullOrEmpty(Param))
                {
                    helper.AutoLogin(Param);
                    Redirect("~/Forum/BoardList.gspx");
                }
                helper.InitPage();
            }

        }

        void DoRowRendering(object sender, Carpa.Web.Script.Content.RowRenderingEventArgs e)
        {
            IDictionary<string, object> rowData = e.RowData;

            rowData.Add("boardurl", Context.ConvertUrl("~/Forum/ShowBoard.gspx?Id=" + rowData["id"].ToString()));

            // The latest-thread link is added only when both latest-issue columns exist and hold
            // non-null values, so a board with no thread gets no link. Example: latestissueid 42
            // gives ShowThread.gspx?Id=42.
            if (rowData.ContainsKey("latestissueid") && rowData.ContainsKey("latestissuetitle") && rowData["latestissueid"] != DBNull.Value && rowData["latestissuetitle"] != DBNull.Value)
            {
                rowData.Add("latestissueurl", Context.ConvertUrl("~/Forum/ShowThread.gspx?Id=" + rowData["latestissueid"].ToString()));
            }
        }

    }

    public class BoardHelper
    {
        DbHelper dbHelper;
        ScriptContext Context;

        public BoardHelper(DbHelper dbHelper, ScriptContext context)
        {
            this.dbHelper = dbHelper;
            this.Context = context;
        }

        public void InitPage()
        {
            IHashObjectList classifiedList = dbHelper.Select("select * from classified");

            foreach (IHashObject item in classifiedList)
            {
                item.Add("classifiedurl", Context.ConvertUrl("~/Forum/ShowClassified.gspx?Id=" + item["id"].ToString()));

                // The parameter is added on each pass because the Select right after it consumes
                // it. The nested query then returns only the boards of this classified, ordered by
                // sequencenum.
                dbHelper.AddParameter("@classifiedid", item["id"]);
                item.Add("boardlist", dbHelper.Select(@"select a.id,a.name,latestissueid,latestissuetitle,threadnumber,issuenumber 
                    from board a where a.classifiedid=@classifiedid order by sequencenum"));

            }

            Context["list"] = classifiedList;
        }

        /// <summary>
        /// Decrypts the value, parses it as URL parameters and requires both UserName and Password.
        /// It then logs in with browser-session expiry, using its own DbHelper rather than the
        /// shared field.
        /// </summary>
        public void AutoLogin(string eParamText)
        {
            string paramText = StringUtils.Decrypt(eParamText);
            IDictionary<string, string> queryParam = AppUtils.ParseUrlParams(paramText);
            if (!queryParam.ContainsKey("UserName") || !queryParam.ContainsKey("Password"))
            {
                throw new Exception("传入的url参数无效！");
            }
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                Member.MemberHelper.InternalLogin(dbHelper, queryParam["UserName"], queryParam["Password"], Member.LoginExpireType.OnlyInBrowser);
            }
        }
    }
}

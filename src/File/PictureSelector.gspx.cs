/*
 * Lets a logged-in user browse and delete pictures they uploaded. Initialize turns away anonymous
 * visitors and gives the grid a PictureDataSource that pages through that user's rows in
 * userfiles. DoPictureRowRendering then builds a thumbnail URL and a full-size URL for each row
 * under the user's data folder. DeleteFile removes one row by id, limited to the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Common;
using Carpa.Dialog;
using Carpa.Web.Script.Content;

namespace MisaLio.File
{
    public class PictureSelector : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            // A user id of 0 means nobody is logged in, so the exception stops the page before any
            // data source is created.
            if (AppUtils.LoginUserId == 0)
            {
                throw new Exception("只有登录用户才能选择图片！");
            }
            this.Context["list"] = new PictureDataSource();
            this.Context["loginUserId"] = AppUtils.LoginUserId;
        }

        void DoPictureRowRendering(object sender, RowRenderingEventArgs e)
        {
            IDictionary<String, object> i = (IDictionary<String, object>)e.RowData;
            // No separator is inserted between the user id and filepath. For example, user 7 with
            // filepath "/Picture" and filename "a.jpg" gives ~/data/7/Picture/a.jpg.
            string srcUrl = this.Context.ConvertUrl(String.Format("~/data/{0}{1}/{2}", AppUtils.LoginUserId, i["filepath"], i["filename"]));
            string smallSrcUrl = this.Context.ConvertUrl(String.Format("~/data/{0}{1}/{2}", AppUtils.LoginUserId, i["filepath"], i["smallfilename"]));
            // "src" gets the URL built from smallfilename and "url" the one built from filename.
            i["src"] = smallSrcUrl;
            i["url"] = srcUrl;
        }

        [WebMethod]
        public void DeleteFile(ulong fileId)
        {
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.AddParameter("@id", fileId);
                dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
                // Matching on both id and userid means an id that belongs to another user matches
                // no row.
                dbHelper.ExecuteNonQuerySQL("delete from userfiles where id=@id and userid=@userid");
            }
        }
    }

    public class PictureDataSource : SqlPagerDataSource
    {
        public PictureDataSource()
            : base(AppUtils.ConnectionString)
        {
        }

        protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
        {
            dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
            // Only rows whose filepath ends in "Picture" are listed, newest upload first.
            pagerParams.SelectClause = @"select a.id,a.filepath,filename, 
                realfilename,filesize, uploaddatetime, smallfilename 
                from userfiles a where userid=@userid and a.filepath like '%Picture'
                order by uploaddatetime desc";
        }
    }
}

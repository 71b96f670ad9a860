/*
 * Backs a page that lists the logged-in user's uploaded files, either as a plain file manager or
 * as a selection dialog. Initialize copies request flags into the page context and gives a
 * FileListDataSource an optional file-type filter. The data source builds a paged query over
 * userfiles for the current user, limited to that type's extensions when the type is known. After
 * each select it drops rows whose file is missing on disk. The nested PageAdapter refuses inserts
 * and updates and deletes only rows that belong to the logged-in user.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Common;

namespace MisaLio.File
{
    [NeedLogin]
    public class FileManager : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["pageAdapterType"] = typeof(PageAdapter);

            // Only the exact string "true" turns this flag on; a missing parameter leaves the page
            // in plain file manager mode.
            Context["ShowSelectPanel"] = (RequestParams["ShowSelectPanel"] == "true");
            Context["pageCaption"] = (bool)Context["ShowSelectPanel"] ? "选择文件对话框" : "文件管理器";
            Context["userid"] = AppUtils.LoginUserId;
            Context["singleSelect"] = RequestParams["SingleSelect"]=="true";
            FileManagerSqlParams p = new FileManagerSqlParams();
            p.selectType = RequestParams["SelectFileType"];
            Context["list"] = new FileListDataSource(p);

            // Inverted flag: the preview is shown unless NotShowPreview is exactly "true".
            Context["showPreview"] = RequestParams["NotShowPreview"] != "true";
        }

        public class FileManagerSqlParams
        {
            public string selectType;
        }


        public class FileListDataSource : SqlPagerDataSource<FileManagerSqlParams>, ISqlPagerDataAfterSelect
        {
            public FileListDataSource(FileManagerSqlParams queryParams)
                : base(AppUtils.ConnectionString)
            {

                this.queryParams = queryParams;
            }

            protected override void DoPrepare(DbHelper dbHelper, SqlPagerParams pagerParams)
            {
                // The user id is bound as a parameter, so each user sees only their own rows
                // whatever type filter is applied.
                dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
                string selectClause = "";

                if (!string.IsNullOrEmpty(queryParams.selectType))
                {
                    int selectIndex = -1;
                    // The type name is matched against FileTypeNames and the matching index is
                    // used to read FileExts, so the two arrays must line up; if several names
                    // match, the last match wins.
                    for (int i = 0; i < FilesUploaderHelper.FileTypeNames.Length; i++)
                    {
                        if (queryParams.selectType == FilesUploaderHelper.FileTypeNames[i])
                        {
                            selectIndex = i;
                        }
                    }
                    // An unknown type name leaves selectIndex at -1, no filter is added, and all
                    // of the user's files are listed.
                    if (selectIndex > -1)
                    {
                        string[] exts = FilesUploaderHelper.FileExts[selectIndex];
                        for (int i = 0; i < exts.Length; i++)
                        {
                            // Builds an OR chain over the extensions, so exts {"jpg","png"} give "
                            // and (fileextname='jpg' or fileextname='png') ".
                            if (i == 0)
                            {
                                selectClause = " and (fileextname='" + exts[i] + "'";
                            }
                            else
                            {
                                selectClause = selectClause + " or fileextname='" + exts[i] + "'";
                            }
                        }
                        // The closing parenthesis is added only when the first branch opened one;
                        // an empty extension list adds no filter at all.
                        if (exts.Length > 0)
                            selectClause += ") ";
                    }
                }
                // Lists newest uploads first.
                pagerParams.SelectClause = "select * from userfiles a where userid=@userid" + selectClause + " order by uploaddatetime desc";

            }

            #region ISqlPagerDataAfterSelect 成员

            /// <summary>
            /// Runs on each fetched page of rows. A row whose physical file
            /// data/{userid}{filepath}/{filename} does not exist is removed from the list only, not
            /// from the table, so the page can show fewer rows than were selected.
            /// </summary>
            public void AfterSelect(DbHelper dbHelper, SqlPagerParams pagerParams, IHashObjectList list)
            {
                // Rows are collected first and removed in a second loop, because a list cannot be
                // changed while foreach is enumerating it.
                IList<IHashObject> shouldDelete = new List<IHashObject>();
                foreach (IHashObject item in list)
                {
                    if (!System.IO.File.Exists(string.Format(SystemInfo.AppBasePath + "data/{0}{1}/{2}", AppUtils.LoginUserId, item["filepath"], item["filename"])))
                    {
                        shouldDelete.Add(item);
                    }
                }
                foreach (IHashObject item in shouldDelete)
                {
                    list.Remove(item);
                }
            }

            #endregion
        }


        public class PageAdapter : Carpa.Web.Script.Content.DataAdapter
        {
            public override void Insert()
            {
                throw new NotSupportedException();
            }

            public override void Update()
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// The delete matches both id and login user id, so a row owned by another user is left
            /// as it is; only the database row is removed.
            /// </summary>
            public override void Delete()
            {
                using (DbHelper dbHelper = AppUtils.CreateDbHelper())
                {
                    dbHelper.AddParameter("@id", data["id"]);
                    dbHelper.AddParameter("@userid", AppUtils.LoginUserId);
                    dbHelper.ExecuteNonQuerySQL("delete from userfiles where id=@id and userid=@userid");
                }
            }
        }
    }
}

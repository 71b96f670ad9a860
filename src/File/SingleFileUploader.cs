/*
 * Exposes a login-protected AJAX method that saves one uploaded file under the "File" category.
 * The upload runs in a database transaction that is committed on success and rolled back on any
 * exception.
 */
using Carpa.Web.Ajax;
using Carpa.Web.Script;

namespace MisaLio.File
{
    [NeedLogin]
    public class SingleFileUploader : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }


        [WebMethod]
        public string SaveData(HashObject data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // The transaction opens before the helper call, so any rows the upload writes are
                // committed or rolled back together.
                dbHelper.BeginTransaction();
                try
                {
                    string rtn = new FilesUploaderHelper().UploadFile(dbHelper, "File", data, false);
                    dbHelper.CommitTransaction();
                    return rtn;
                }
                catch
                {
                    // Rolls back the helper's partial writes, then rethrows so the caller still
                    // sees the original exception.
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }


    }
}

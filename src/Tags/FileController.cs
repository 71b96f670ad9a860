/*
 * Session-enabled Ajax web service whose single method returns the first URL FileHelper.GetFileUrl
 * gives for a file id; HtmlEditor registers this service's script proxy for its client code.
 */
using Carpa.Web.Ajax;
using Carpa.Web.Script.Content;
using System.Web;
using Carpa.Web.Script;
using MisaLio.Shop;
using NarniaServiceCenter;
using MisaLio.File;

namespace MisaLio.Tags
{
    [WebService(EnableSession = true)]
    public class FileController : WebService
    {
        [WebMethod]
        public string GetFileUrl(ulong fileId)
        {
            using(DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // Only element 0 of the returned URLs is used, and the database helper is disposed
                // once the value has been taken.
                return FileHelper.GetFileUrl(dbHelper,fileId)[0];
            }
        }
    }
}

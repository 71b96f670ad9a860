/*
 * Looks up one userfiles row by id and turns it into two app-relative paths under ~/data: one for
 * the full file and one for its small version. It throws when no row matches the id.
 */
using System;
using Carpa.Web.Script;
using Carpa.Common;

namespace MisaLio.File
{
    internal class FileHelper
    {

        public static string[] GetFileUrl(DbHelper dbHelper, ulong Id)
        {
            dbHelper.AddParameter("@id", Id);
            IHashObject fileInfo = dbHelper.SelectFirstRow("select * from userfiles where id=@id");
            if (fileInfo == null)
            {
                throw new Exception("找不到文件！");
            }

            string[] imageUrls = new string[2];
            // No separator is put between user id and filepath, so userid 7, filepath "/a" and
            // filename "x.png" give ~/data/7/a/x.png.
            imageUrls[0] = string.Format("~/data/{0}{1}/{2}", fileInfo["userid"].ToString(), fileInfo["filepath"], fileInfo["filename"]);
            imageUrls[1] = string.Format("~/data/{0}{1}/{2}", fileInfo["userid"].ToString(), fileInfo["filepath"], fileInfo["smallfilename"]);
            return imageUrls;
        }
    }
}

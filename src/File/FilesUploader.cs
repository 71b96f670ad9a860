/*
 * Login-guarded page whose single AJAX method passes posted upload data to a new
 * FilesUploaderHelper and returns that helper's string result.
 */
using Carpa.Web.Ajax;
using Carpa.Web.Script;

namespace MisaLio.File
{
    [NeedLogin]
    public class FilesUploader : Page
    {
        public override void Initialize()
        {           
            base.Initialize();
        }

        [WebMethod]
        public string SaveData(HashObject data)
        {
            FilesUploaderHelper dataHelper = new FilesUploaderHelper();
            return dataHelper.SaveData(data);
        }
    }
}

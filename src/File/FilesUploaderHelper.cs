/*
 * Stores files posted from a form under a per-user folder and records each one in the userfiles
 * table. SaveData opens a database transaction and calls UploadFile for the fields File1 to
 * File10. UploadFile sorts the file by extension with GetFileType, then checks its size and builds
 * a year/month/type subfolder in CheckAndGetFilePath. For pictures it also writes a 64-pixel
 * thumbnail, then it inserts the row through insertFileInformation and saves the file. The
 * returned row ids are joined with commas in field order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using Carpa.Web.Script;
using Carpa.Web.Ajax;

namespace MisaLio.File
{
    public class FilesUploaderHelper
    {
        /// <summary>
        /// Indexed by FUFileType, so the order must match the enum; CheckAndGetFilePath uses the
        /// entry as the last folder name.
        /// </summary>
        public static string[] FileTypeNames = {"Picture", "Video", "Audio", "Flash", "Other", "Invalid"};
        /// <summary>
        /// Values double as indexes into FileTypeNames and FileExts; Length is the member count,
        /// not a file type.
        /// </summary>
        public enum FUFileType
        {
            ftPicture,
            ftVideo,
            ftAudio,
            ftFlash,
            ftOther,
            ftInvalid,
            Length
        };
        //图片、视频、音频、FLASH、附件
        public static string[][] FileExts = {new string[] {".jpg", ".bmp", ".jpeg", ".gif", ".png"},
                                             new string[] {".avi", ".mp4", ".flv", ".mpg", ".rm", ".wmv", ".asf", ".mov", ".wma"},
                                             new string[] {".wav", ".mpv", ".mp3"},
                                             new string[] {".swf"},
                                             new string[] {".txt", ".ram", ".doc", ".pdf", ".docx"},
                                             new string[] {} //Invalid
                                            };
        /// <summary>
        /// Compares the extension exactly, so callers must pass it lowercased and with its leading
        /// dot, as UploadFile does. The loop stops before ftInvalid, whose list is empty. For
        /// example ".JPG" lowered to ".jpg" matches the first list and yields ftPicture, while
        /// ".exe" or an empty extension matches nothing and yields ftInvalid.
        /// </summary>
        public static FUFileType GetFileType(string fileExt)
        {
            int t;
            for (t = 0; t < (int)FUFileType.ftInvalid; t++)
            {
                foreach (string ext in FileExts[t])
                {
                    if (ext == fileExt)
                        return (FUFileType)t;
                }
            }
            return FUFileType.ftInvalid;
        } 
        /// <summary>
        /// Carries one upload's values from UploadFile to insertFileInformation; fileSize is the
        /// posted length in bytes.
        /// </summary>
        internal struct UploadFileInformation
        {
          public string saveFilePath;    //数据库用
          public string uploadFileName;  //数据库用
          public string saveFileName;    //数据库用
          public string saveThumbFileName;  //数据库用
          public string fileExtension;
          public string fileId;
          public int fileSize;
          public UInt64 userId;
        }
        /// <summary>
        /// Throws for a forbidden type or an oversized file, otherwise returns the relative folder
        /// "/year/month/TypeName". Video and audio may be up to 5 MB (5 × 1024 × 1024 bytes);
        /// pictures, Flash and other files may be up to 1 MB. The month has no leading zero, so a
        /// picture uploaded in March goes to "/&lt;year&gt;/3/Picture".
        /// </summary>
        private string CheckAndGetFilePath(HttpPostedFile file, FUFileType fileType)
        {
            string uploadFileName = file.FileName;

            switch (fileType)
            {
                case FUFileType.ftVideo:
                case FUFileType.ftAudio:
                    if (file.ContentLength > 5 * 1024 * 1024)
                    {
                        throw new Exception("上传音视频文件不能大于5M！");
                    }
                    break;
                case FUFileType.ftInvalid:
                    throw new Exception(String.Format("文件{0}为禁止上传类型！", file.FileName));
                case FUFileType.ftPicture:
                default:
                    if (file.ContentLength > 1024 * 1024)
                    {
                        throw new Exception("上传文件不能大于1M！");
                    }
                    break;
            }

            // 分类目录
            DateTime now = DateTime.Now;
            string result = String.Format("/{0}/{1}/", now.Year.ToString(), now.Month.ToString());
            return result + FilesUploaderHelper.FileTypeNames[(int)fileType]; //一般网址不会严格区分大小写
        }

        /// <summary>
        /// Uses the caller's DbHelper, so the insert runs inside the transaction that SaveData
        /// opened; the upload time is taken here, at insert.
        /// </summary>
        internal void insertFileInformation(DbHelper dbHelper, UploadFileInformation fileInfo)
        {
            dbHelper.AddParameter("@filePath", fileInfo.saveFilePath);
            dbHelper.AddParameter("@saveFileName", fileInfo.saveFileName);
            dbHelper.AddParameter("@saveSmallFileName", fileInfo.saveThumbFileName);
            dbHelper.AddParameter("@fileExtension", fileInfo.fileExtension);
            dbHelper.AddParameter("@fileSize", fileInfo.fileSize);
            dbHelper.AddParameter("@userid", fileInfo.userId);
            dbHelper.AddParameter("@uploadFileName", fileInfo.uploadFileName);
            dbHelper.AddParameter("@uf_id", fileInfo.fileId);
            dbHelper.AddParameter("@uploaddatetime", DateTime.Now);

            string sql = @"insert into userfiles (id,filepath, filename, smallfilename, fileextname, 
                    filesize, userid,realfilename,uploaddatetime)
                    values (@uf_id, @filePath, @saveFileName, @saveSmallFileName, @fileExtension, @fileSize, @userId, @uploadFileName, @uploaddatetime)";
            dbHelper.ExecuteNonQuerySQL(sql);
        }

        /// <summary>
        /// Returns "" when the field is absent or holds no named file, throws when the file is
        /// empty, and otherwise returns the new row id. Files land in AppBasePath + "data/" + the
        /// login user id + the folder from CheckAndGetFilePath. They are saved under a generated
        /// name that keeps the original extension; the original name is kept only in the database
        /// row.
        /// </summary>
        public string UploadFile(DbHelper dbHelper, string field, IHashObject data, bool autoTitle)
        {
            string fieldTitle = field + "_Title";
            string fieldDescription = field + "_Description";

            //没有上传文件及文件已上传情况
            if (!data.ContainsKey(field))
            {
                return "";
            }
            
            HttpPostedFile file = (HttpPostedFile)data[field];
            if ((file == null) || (file.FileName == ""))
                return "";
            if (file.ContentLength == 0)
            {
                throw new Exception("上传的文件不存在或没有内容");
            }

            UploadFileInformation fileInfo = new UploadFileInformation();

            string curDisk = Carpa.Common.SystemInfo.AppBasePath;

            string basePath = curDisk + "data/" + AppUtils.LoginUserId.ToString();
            string uploadFileName = Path.GetFileName(file.FileName);
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            
            // Lowercasing here is what lets GetFileType's exact comparison accept ".PNG" or
            // ".Jpg".
            FUFileType fileType = GetFileType(Path.GetExtension(uploadFileName).ToLower());
  
            fileInfo.saveFilePath = CheckAndGetFilePath(file, fileType);
            
            
            basePath = basePath+fileInfo.saveFilePath;
       
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            fileInfo.fileSize = file.ContentLength;
            fileInfo.fileExtension = System.IO.Path.GetExtension(uploadFileName);
         
            // A fresh id as file name keeps two uploads with the same original name from
            // overwriting each other.
            fileInfo.saveFileName = DbHelper.NewCuid().ToString() + fileInfo.fileExtension;
            
            fileInfo.uploadFileName = uploadFileName;
            if (fileType == FUFileType.ftPicture)
            {
                fileInfo.saveThumbFileName = DbHelper.NewCuid().ToString() + fileInfo.fileExtension;
                System.Drawing.Image image = System.Drawing.Image.FromStream(file.InputStream);
                using (image)
                {
                    // Fits the thumbnail into 64 × 64 and keeps the aspect ratio. A 200 × 100
                    // image gives 64 × 32. A 100 × 400 image first gives height 256, so the height
                    // is capped at 64 and the width becomes 16. Integer division rounds down.
                    int width = 64;
                    int height = width * image.Height / image.Width;
                    if (height > 64)
                    {
                        height = 64;
                        width = height * image.Width / image.Height;
                    }
                    System.Drawing.Image thumbnail = image.GetThumbnailImage(width, height, null, IntPtr.Zero);
                    using (thumbnail)
                    {
                        thumbnail.Save(basePath + "/" + fileInfo.saveThumbFileName);
                    }
                }
            }
            else
                fileInfo.saveThumbFileName = fileInfo.saveFileName; //ftVideo, ftAudio, ftFlash, ftOther, ftInvalid

            fileInfo.fileId = DbHelper.NewCuid().ToString();
            fileInfo.userId = AppUtils.LoginUserId;
            // The row is inserted before the file is written, so if SaveAs throws, the exception
            // reaches SaveData and the insert is rolled back.
            insertFileInformation(dbHelper, fileInfo);

            file.SaveAs(basePath + "/" + fileInfo.saveFileName);
            return fileInfo.fileId;
        }

        /// <summary>
        /// Returns ten comma-separated slots, one per field from File1 to File10, with empty slots
        /// for fields that hold no file; if only File2 holds a file the result is
        /// ",&lt;id&gt;,,,,,,,,". Any exception rolls back every row of the call, but files already
        /// written to disk are outside the transaction.
        /// </summary>
        public string SaveData(HashObject data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.BeginTransaction();
                try
                {
                    string result = "";
                    for (int i = 0; i < 10; i++)
                    {
                        string fieldName = "File" + (i + 1).ToString();
                        string temp = UploadFile(dbHelper, fieldName, data, true);
                        // Puts the comma before every entry but the first, so empty results still
                        // keep their position.
                        string tempSplit = (i == 0) ? ("") : ",";
                        result = result + tempSplit + temp;
                    }
                    dbHelper.CommitTransaction();
                    return result;
                }
                catch
                {
                    dbHelper.RollbackTransaction();
                    throw;
                }
            }
        }
    }
}

/*
 * Sends one stored user file to the HTTP response. It finds the row by the FileId request
 * parameter and builds the physical path under the application's data folder. It then sets headers
 * according to FileType, writes the whole file and ends the response. With no FileType the file
 * goes out as a download attachment and the row's downloadnum is incremented. With
 * FileType=Picture it is sent with an image content type chosen from the file extension.
 */
using System;
using System.Text;
using Carpa.Web.Script;
using System.Web;
using System.IO;
using System.Web.Security;

namespace MisaLio.File
{
	/// <summary>
	/// GetFile 的摘要说明
	/// </summary>
	public class GetFile : FileContent
	{
		/// <summary>
		/// URL-encodes the display name as UTF-8 so non-ASCII names fit in the header; a space
		/// becomes '+'.
		/// </summary>
		private static string UTF_FileName(string filename)
		{
			return HttpUtility.UrlEncode(filename, Encoding.UTF8);
		}

		public override void Initialize()
		{
			base.Initialize();

			ulong fileId = DbHelper.ParseCuid(RequestParams["FileId"]);

			using (DbHelper dbHelper = AppUtils.CreateDbHelper())
			{
				dbHelper.AddParameter("@fileid", fileId);
				IHashObject file = dbHelper.SelectSingleRow("select * from userfiles where id=@fileid");
				AppUtils.AssertNotNull(file, "找不到文件！");

				string filePhyPath;
				string fileName = file["filename"].ToString();

				// filepath is appended directly after userid, so userid 5, filepath /docs and
				// filename a.png give <AppBasePath>data/5/docs/a.png.
				filePhyPath = string.Format(@"{0}data/{1}{2}/{3}",
					Carpa.Common.SystemInfo.AppBasePath, file["userid"].ToString(), file["filepath"], fileName);

				string fileType = RequestParams["FileType"];
				if (string.IsNullOrEmpty(fileType))
				{
					Response.ContentType = "application/octet-stream";
					HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + UTF_FileName(file["realfilename"].ToString()) + "\";");
				}
				else if (fileType == "Picture")
				{
					string extensionName = Path.GetExtension(fileName).ToLower();
					if (extensionName == ".jpg" || extensionName == ".jpeg")
					{
						Response.ContentType = "image/jpeg";
					}
					else if (extensionName == ".png")
					{
						Response.ContentType = "image/png";
					}
					else if (extensionName == ".gif")
					{
						Response.ContentType = "image/gif";
					}
					else
					{
						// Any other extension, or none, falls back to image/bmp.
						Response.ContentType = "image/bmp";
					}
				}

				using (FileStream fs = new FileStream(filePhyPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// The whole file goes into one buffer; Convert.ToInt32 throws
					// OverflowException for a length above int.MaxValue.
					int intFileSize = Convert.ToInt32(fs.Length);
					HttpContext.Current.Response.AddHeader("Content-Length", intFileSize.ToString().Trim());
					byte[] ByData = new byte[intFileSize];

					fs.Read(ByData, 0, intFileSize);
					Response.OutputStream.Write(ByData, 0, intFileSize);

					// Only attachment downloads are counted; picture requests leave downloadnum
					// unchanged.
					if (string.IsNullOrEmpty(fileType))
					{
						dbHelper.AddParameter("@fileid", fileId);
						dbHelper.ExecuteNonQuerySQL("update userfiles set downloadnum=downloadnum+1 where id=@fileid");
					}
				}
			}

			End();
		}
	}
}

/*
 * Tests of file handling build solid-colour PNGs in memory with Png, upload them with other files
 * through Site sessions, and then compare the answers, rendered pages and userfiles rows with the
 * files on disk under WebRoot. UploadPictureAndText uploads a 200x100 picture and a two-byte text
 * file in one post and returns the ids from the answer, which the later tests feed to the file
 * manager, picture selector, download page and URL service. A second registered session is used to
 * show that another member's delete leaves the first member's file in place.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>Files: uploads with thumbnails, the file manager, the picture selector, downloads and the URL service.</summary>
    public class FileTests
    {
        /// <summary>
        /// The site's folder, found by going two levels up from the test assembly's folder and into
        /// src; tests read and delete saved files here directly.
        /// </summary>
        internal static readonly string WebRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(FileTests).Assembly.Location), "..", "..", "src"));

        /// <summary>
        /// Returns the bytes of a PNG of the given size filled with one colour; ContentTests also
        /// uses it for logos.
        /// </summary>
        internal static byte[] Png(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Posts a 200x100 picture as File1 and a text file holding "hi" as File2, asserts status
        /// 200 and splits the answer on commas, so index 0 is the picture's id and index 1 the text
        /// file's.
        /// </summary>
        static string[] UploadPictureAndText(Site site)
        {
            var answer = site.Upload("/File/FilesUploader.gspx", "SaveData", null,
                ("File1", "picture.png", Png(200, 100)), ("File2", "notes.txt", new byte[] { 104, 105 }));
            Assert.Equal(200, answer.Status);
            return ((string)answer.Value).Split(',');
        }

        /// <summary>
        /// Counts the userfiles rows owned by the named user, so tests can check that a refused
        /// post saved nothing.
        /// </summary>
        static long UserFiles(string name)
        {
            return Convert.ToInt64(Site.Scalar("select count(*) from userfiles where userid=@u", ("u", Site.UserId(name))));
        }

        [Fact]
        public void UploadSavesEachFileOfAMemberWithAThumbnailForPicturesAndRefusesTheWholePostOnABadFile()
        {
            using (Site site = new Site())
            {
                // A visitor who isn't logged in gets 302, and nothing is saved, neither a row for
                // user 0 nor a data/0 folder.
                Assert.Equal(302, site.Upload("/File/FilesUploader.gspx", "SaveData", null, ("File1", "picture.png", Png(20, 10))).Status);
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from userfiles where userid=0")));
                Assert.False(Directory.Exists(Path.Combine(WebRoot, "data", "0")));
                string name = site.Register("uploader");
                string[] ids = UploadPictureAndText(site);
                // The answer always has 10 slots; only the two posted files fill theirs and the
                // rest are empty strings.
                Assert.Equal(10, ids.Length);
                Assert.True(ids[0] != "" && ids[1] != "" && ids.Skip(2).All(id => id == ""));
                string small = (string)Site.Scalar("select smallfilename from userfiles where id=@id", ("id", ids[0]));
                string path = (string)Site.Scalar("select filepath from userfiles where id=@id", ("id", ids[0]));
                Assert.StartsWith("/" + DateTime.Now.Year + "/" + DateTime.Now.Month + "/Picture", path);
                // The thumbnail keeps the picture's proportions: 200x100 becomes 64x32, both sides
                // scaled by 0.32.
                using (Image thumbnail = Image.FromStream(site.Get("/data/" + Site.UserId(name) + path + "/" + small).Content.ReadAsStreamAsync().Result))
                    Assert.Equal(new Size(64, 32), thumbnail.Size);

                long before = UserFiles(name);
                // One allowed and one forbidden file in the same post: the whole post is refused,
                // and the row count compared at the end shows that ok.txt was not saved either.
                var forbidden = site.Upload("/File/FilesUploader.gspx", "SaveData", null, ("File1", "ok.txt", new byte[] { 1 }), ("File2", "run.exe", new byte[] { 1 }));
                Assert.Equal((500, (object)"文件run.exe为禁止上传类型！"), forbidden);
                // One byte over 1 MB for a picture, and below one byte over 5 MB for a video, are
                // each refused with their own message.
                var bigPicture = site.Upload("/File/FilesUploader.gspx", "SaveData", null, ("File1", "big.jpg", new byte[1024 * 1024 + 1]));
                Assert.Equal((500, (object)"上传文件不能大于1M！"), bigPicture);
                var bigVideo = site.Upload("/File/FilesUploader.gspx", "SaveData", null, ("File1", "big.flv", new byte[5 * 1024 * 1024 + 1]));
                Assert.Equal((500, (object)"上传音视频文件不能大于5M！"), bigVideo);
                Assert.Equal(before, UserFiles(name));
            }
        }

        [Fact]
        public void SingleUploadAnswersTheNewIdOrTheRefusal()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                var answer = site.Upload("/File/SingleFileUploader.gspx", "SaveData", null, ("File", "a.pdf", new byte[] { 37, 80 }));
                // The single uploader's Value is the new row's id, and that row belongs to the
                // uploading member.
                Assert.Equal(Site.UserId(name), Convert.ToUInt64(Site.Scalar("select userid from userfiles where id=@id", ("id", answer.Value))));
                Assert.Equal((500, (object)"文件a.exe为禁止上传类型！"), site.Upload("/File/SingleFileUploader.gspx", "SaveData", null, ("File", "a.exe", new byte[] { 1 })));
            }
        }

        [Fact]
        public void FileManagerPagesTheMembersFilesByTypeAndDeletesOnlyItsOwnRows()
        {
            using (Site site = new Site())
            using (Site other = new Site())
            {
                string name = site.Register();
                string[] ids = UploadPictureAndText(site);
                string all = site.Page("/File/FileManager.gspx");
                Assert.True(all.IndexOf(ids[1]) < all.IndexOf(ids[0]) || all.IndexOf(ids[0]) > 0);
                Assert.Contains(ids[1], all);
                Assert.Contains("<td id=\"pageCaption\">文件管理器</td>", all);
                string pictures = site.Page("/File/FileManager.gspx?SelectFileType=Picture&ShowSelectPanel=true&SingleSelect=true&NotShowPreview=true");
                Assert.Contains(ids[0], pictures);
                Assert.DoesNotContain(ids[1], pictures);
                Assert.Contains("<td id=\"pageCaption\">选择文件对话框</td>", pictures);
                Assert.Contains("<td id=\"singleSelect\">true</td>", pictures);
                Assert.Contains("<td id=\"showPreview\">false</td>", pictures);

                string textFile = (string)Site.Scalar("select concat(filepath, '/', filename) from userfiles where id=@id", ("id", ids[1]));
                // Removes the text file from disk while its row stays; the file manager is then
                // expected to leave it out of the listing.
                System.IO.File.Delete(WebRoot + "/data/" + Site.UserId(name) + textFile);
                Assert.DoesNotContain(ids[1], site.Page("/File/FileManager.gspx"));

                other.Register();
                // Another member's delete of the picture leaves its row in place, while the
                // owner's delete below removes it.
                other.Call("/File/FileManager.gspx?Adapter=Delete", "", ("data", Site.Data(("id", ids[0]))));
                Assert.Equal(1L, Convert.ToInt64(Site.Scalar("select count(*) from userfiles where id=@id", ("id", ids[0]))));
                site.Call("/File/FileManager.gspx?Adapter=Delete", "", ("data", Site.Data(("id", ids[0]))));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from userfiles where id=@id", ("id", ids[0]))));
                // The file manager refuses Insert and Update with status 500.
                Assert.Equal(500, site.Call("/File/FileManager.gspx?Adapter=Insert", "", ("data", Site.Data(("id", 1)))).Status);
                Assert.Equal(500, site.Call("/File/FileManager.gspx?Adapter=Update", "", ("data", Site.Data(("id", 1)))).Status);
            }
        }

        [Fact]
        public void PictureSelectorListsPicturesWithTheirUrlsForMembersOnly()
        {
            using (Site site = new Site())
            using (Site other = new Site())
            {
                // A visitor who is not logged in gets only the message that members must log in to
                // choose pictures.
                Assert.Contains("只有登录用户才能选择图片！", site.Get("/File/PictureSelector.gspx").Content.ReadAsStringAsync().Result);
                string name = site.Register();
                string[] ids = UploadPictureAndText(site);
                string page = site.Page("/File/PictureSelector.gspx");
                string file = (string)Site.Scalar("select concat(filepath, '/', filename) from userfiles where id=@id", ("id", ids[0]));
                string small = (string)Site.Scalar("select concat(filepath, '/', smallfilename) from userfiles where id=@id", ("id", ids[0]));
                // url is the full picture and src its thumbnail, both under /data/ followed by the
                // owner's id; the text file is not listed.
                Assert.Contains("<td class=\"url\">/data/" + Site.UserId(name) + file + "</td>", page);
                Assert.Contains("<td class=\"src\">/data/" + Site.UserId(name) + small + "</td>", page);
                Assert.DoesNotContain(ids[1], page);
                other.Register();
                // The other member's DeleteFile answers without error, yet the picture stays in
                // the owner's list.
                other.Ok("/File/PictureSelector.gspx", "DeleteFile", ("fileId", ids[0]));
                Assert.Contains(ids[0], site.Page("/File/PictureSelector.gspx"));
                site.Ok("/File/PictureSelector.gspx", "DeleteFile", ("fileId", ids[0]));
                Assert.DoesNotContain(ids[0], site.Page("/File/PictureSelector.gspx"));
            }
        }

        [Fact]
        public void DownloadSendsAnAttachmentAndCountsItButShowsPicturesInline()
        {
            using (Site site = new Site())
            {
                site.Register();
                string[] ids = UploadPictureAndText(site);
                // The text file is sent as an attachment under its uploaded name and counted:
                // downloadnum becomes 1.
                var download = site.Get("/File/GetFile.gspx?FileId=" + ids[1]);
                Assert.Equal("hi", download.Content.ReadAsStringAsync().Result);
                Assert.Contains("attachment; filename=\"notes.txt\"", string.Join(";", download.Content.Headers.GetValues("Content-Disposition")));
                Assert.Equal(1, Convert.ToInt32(Site.Scalar("select downloadnum from userfiles where id=@id", ("id", ids[1]))));

                // With FileType=Picture the file is sent as image/png and not counted. The length
                // check relies on Png giving bytes of the same length for the same size.
                var picture = site.Get("/File/GetFile.gspx?FileId=" + ids[0] + "&FileType=Picture");
                Assert.Equal("image/png", picture.Content.Headers.ContentType.MediaType);
                Assert.Equal(Png(200, 100).Length, picture.Content.ReadAsByteArrayAsync().Result.Length);
                Assert.Equal(0, Convert.ToInt32(Site.Scalar("select downloadnum from userfiles where id=@id", ("id", ids[0]))));
            }
        }

        [Fact]
        public void FileUrlServiceAnswersTheDataPath()
        {
            using (Site site = new Site())
            {
                string name = site.Register();
                string[] ids = UploadPictureAndText(site);
                string file = (string)Site.Scalar("select concat(filepath, '/', filename) from userfiles where id=@id", ("id", ids[0]));
                // The service answers the file's path under ~/data/ and the owner's id; an id with
                // no row, such as 1, gets (500, "找不到文件！").
                Assert.Equal("~/data/" + Site.UserId(name) + file, site.Ok("/MisaLio.Tags.FileController.ajax", "GetFileUrl", ("fileId", ids[0])));
                Assert.Equal((500, (object)"找不到文件！"), site.Call("/MisaLio.Tags.FileController.ajax", "GetFileUrl", ("fileId", 1)));
            }
        }
    }
}

/*
 * Calls helper rules of the site directly, with no running site, and pins their results for fixed
 * inputs. The tests cover query splitting, LIKE escaping, path objects, typed lookups, short
 * strings, rounding, Bill99 signing and errors, file types and password hashing.
 */
using System.Collections.Generic;
using MisaLio.File;
using MisaLio.Member;
using MisaLio.Shop;
using Carpa.Web.Script;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>The rules in src/ that the jobs rest on, called directly.</summary>
    public class RuleTests
    {
        [Fact]
        public void ParseUrlParamsSplitsFieldsAndRejectsRepeatsAndFieldsWithoutValue()
        {
            // The empty segment from "&&" is skipped, and the Password value stops at its second
            // '=', so it is "a" and not "a=b".
            var result = AppUtils.ParseUrlParams("UserName=tom&&Password=a=b");
            Assert.Equal("tom", result["UserName"]);
            Assert.Equal("a", result["Password"]);
            // A repeated key and a field with no '=' both throw instead of being ignored.
            Assert.Throws<System.ArgumentException>(() => AppUtils.ParseUrlParams("a=1&a=2"));
            Assert.Throws<System.IndexOutOfRangeException>(() => AppUtils.ParseUrlParams("RecommenderId"));
        }

        [Fact]
        public void LikeStringsEscapeBackslashAndPercent()
        {
            // GetLikeStr escapes backslash and percent and then wraps the text in '%'.
            // GetLeftLikeStr appends one '%', for prefix matches.
            Assert.Equal(@"50\%", AppUtils.GetValidateStr("50%"));
            Assert.Equal(@"%a\\b\%%", AppUtils.GetLikeStr(@"a\b%"));
            Assert.Equal("ab%", AppUtils.GetLeftLikeStr("ab"));
        }

        [Fact]
        public void CreatePathObjectFillsFourSlots()
        {
            // Two names and one url: the second url slot is empty, so isurl2 is false, and the
            // unused third slot is null.
            IHashObject path = AppUtils.CreatePathObject(new[] { "首页", "论坛" }, new[] { "/Main.gspx" });
            Assert.Equal(2, path["count"]);
            Assert.Equal("论坛", path["path2"]);
            Assert.Equal(true, path["havepath2"]);
            Assert.Null(path["path3"]);
            Assert.Equal(false, path["havepath3"]);
            Assert.Equal(true, path["isurl1"]);
            Assert.Equal(false, path["isurl2"]);
            Assert.False(path.ContainsKey("cssClass1"));
            Assert.Equal("x", AppUtils.CreatePathObject(new[] { "a" }, new string[0], new[] { "x" })["cssClass1"]);
        }

        [Fact]
        public void FetchValueFallsBackToDefaultThenZeroThenEmpty()
        {
            var data = new Dictionary<string, object> { { "qty", "3" }, { "name", System.DBNull.Value } };
            // The string "3" is converted to decimal. A missing key gives zero, DBNull gives ""
            // for string, and the int default 7 becomes the ulong 7.
            Assert.Equal(3m, AppUtils.FetchValue<decimal>(data, "qty"));
            Assert.Equal(0m, AppUtils.FetchValue<decimal>(data, "missing"));
            Assert.Equal("", AppUtils.FetchValue<string>(data, "name"));
            Assert.Equal(7UL, AppUtils.FetchValue<ulong>(data, "missing", 7));
        }

        [Fact]
        public void ShortStringsAndNumbers()
        {
            Assert.Equal("abc...", AppUtils.GetShortString("abcdef", 3));
            Assert.Equal("abc", AppUtils.GetShortString("abc", 3));
            Assert.Null(AppUtils.GetShortString(null, 3));
            // The midpoint 2.5 must give 3, not the 2 that Math.Round's default banker's rounding
            // gives.
            Assert.Equal("12.5", AppUtils.DecimalToStr(12.5000m));
            Assert.Equal(3m, AppUtils.Round(2.5m, 0));
        }

        [Fact]
        public void Bill99SigningJoinsNonEmptyParamsAndHashesThem()
        {
            // An empty value leaves the string unchanged, and the first pair added gets no leading
            // '&'.
            string s = Bill99Utils.appendParam("", "a", "");
            s = Bill99Utils.appendParam(s, "b", "1");
            s = Bill99Utils.appendParam(s, "c", "2");
            Assert.Equal("b=1&c=2", s);
            // The expected value is the lowercase hex MD5 of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Bill99Utils.GetMD5("abc", "utf-8"));
        }

        [Fact]
        public void Bill99ErrorsNameKnownCodesOnly()
        {
            Assert.Equal("商户号不存在", Bill99Errors.GetErrorMessage("10006"));
            Assert.Equal("未知错误！", Bill99Errors.GetErrorMessage("99999"));
        }

        [Fact]
        public void FileTypesFollowTheExtension()
        {
            Assert.Equal(FilesUploaderHelper.FUFileType.ftPicture, FilesUploaderHelper.GetFileType(".png"));
            Assert.Equal(FilesUploaderHelper.FUFileType.ftVideo, FilesUploaderHelper.GetFileType(".flv"));
            Assert.Equal(FilesUploaderHelper.FUFileType.ftAudio, FilesUploaderHelper.GetFileType(".mp3"));
            Assert.Equal(FilesUploaderHelper.FUFileType.ftFlash, FilesUploaderHelper.GetFileType(".swf"));
            Assert.Equal(FilesUploaderHelper.FUFileType.ftOther, FilesUploaderHelper.GetFileType(".pdf"));
            Assert.Equal(FilesUploaderHelper.FUFileType.ftInvalid, FilesUploaderHelper.GetFileType(".exe"));
            // Extensions are matched case-sensitively, so ".PNG" is invalid.
            Assert.Equal(FilesUploaderHelper.FUFileType.ftInvalid, FilesUploaderHelper.GetFileType(".PNG"));
        }

        [Fact]
        public void MemberPasswordsAreLowerCaseMd5()
        {
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", MemberHelper.MD5("123456"));
        }
    }
}

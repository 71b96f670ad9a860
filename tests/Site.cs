/*
 * Wraps HTTP and database access for tests against a site that is already running. Each Site
 * instance is one visitor with its own CookieContainer, so separate instances get separate
 * sessions; the static members read and write the database directly. Call, Ok and Upload post web
 * methods as form fields or multipart data and turn the answer into a status and a parsed JSON
 * value. NewName and NewId give tests names and ids that do not collide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Carpa.Web.Script;

namespace MisaLio.Tests
{
    /// <summary>One visitor of the running site: its own cookies, so its own session.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Both settings can be overridden by environment variables; otherwise they point at a
        /// local site and database.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("SITE_DB")
            ?? "Server=127.0.0.1;Port=3306;Database=misalio;User ID=misalio;Password=misalio;CharSet=utf8mb4";

        /// <summary>
        /// Public so another HttpClient can join this visitor's session, as ShopTests.Pay does.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        readonly HttpClient client;

        public Site()
        {
            // Redirects are not followed, so Page fails on a redirect instead of reading the
            // target page.
            client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
            client.Timeout = TimeSpan.FromMinutes(2);
        }

        public void Dispose()
        {
            client.Dispose();
        }

        public HttpResponseMessage Get(string path)
        {
            // Blocks on the task; any status is returned without a check.
            return client.GetAsync(Url + path).Result;
        }

        public string Page(string path)
        {
            HttpResponseMessage response = Get(path);
            Assert200(response, path);
            return response.Content.ReadAsStringAsync().Result;
        }

        static void Assert200(HttpResponseMessage response, string path)
        {
            // Puts the path, status and body in the exception, so a failing test shows the
            // server's answer.
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(path + " answered " + (int)response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Calls a web method (none: a grid's data adapter named in the path) with the form fields; answers (status, parsed JSON).</summary>
        public (int Status, object Value) Call(string path, string method, params (string Name, object Value)[] fields)
        {
            var form = fields.Select(f => new KeyValuePair<string, string>(f.Name, FieldText(f.Value)));
            // An empty method posts to the path itself. Otherwise Method is appended with '&' when
            // the path already has a query, and with '?' when it does not.
            string url = Url + path + (method == "" ? "" : (path.Contains("?") ? "&" : "?") + "Method=" + method);
            HttpResponseMessage response = client.PostAsync(url,
                new FormUrlEncodedContent(form)).Result;
            return Answer(response);
        }

        static (int, object) Answer(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().Result;
            // An empty body or the text "null" gives null. A body that is not JSON is returned as
            // text; JSON is parsed into dictionaries, arrays and values.
            object value = text.Length == 0 || text == "null" ? null : !response.Content.Headers.ContentType.MediaType.Contains("json") ? (object)text : new JavaScriptSerializer().DeserializeObject(text);
            return ((int)response.StatusCode, value);
        }

        static string FieldText(object value)
        {
            // Booleans are sent as lowercase "true" or "false", where Convert.ToString would give
            // "True". Dictionaries and arrays are sent as JSON text.
            if (value is string text)
                return text;
            if (value is bool flag)
                return flag ? "true" : "false";
            if (value is IDictionary<string, object> || value is Array)
                return new JavaScriptSerializer().Serialize(value);
            return Convert.ToString(value);
        }

        /// <summary>Like Call, but fails unless the method answered 200.</summary>
        public object Ok(string path, string method, params (string Name, object Value)[] fields)
        {
            var answer = Call(path, method, fields);
            if (answer.Status != 200)
                throw new Exception(path + " " + method + " answered " + answer.Status + ": " + answer.Value);
            return answer.Value;
        }

        /// <summary>Posts files (and JSON data) to a method taking a HashObject.</summary>
        public (int Status, object Value) Upload(string path, string method, IDictionary<string, object> data, params (string Field, string FileName, byte[] Content)[] files)
        {
            var content = new MultipartFormDataContent();
            // The data part is always sent; null data becomes an empty JSON object.
            content.Add(new StringContent(new JavaScriptSerializer().Serialize(data ?? new Dictionary<string, object>())), "data");
            foreach (var file in files)
            {
                var part = new ByteArrayContent(file.Content);
                // The header is written by hand so the field name and file name appear exactly as
                // given.
                part.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"" + file.Field + "\"; filename=\"" + file.FileName + "\"");
                content.Add(part);
            }
            return Answer(client.PostAsync(Url + path + "?Method=" + method, content).Result);
        }

        /// <summary>Reads the verification code: the text of the image the site shows.</summary>
        public string VerificationCode()
        {
            string svg = client.GetStringAsync(Url + "/VerificationCode.axd").Result;
            // Takes the text of the first <text> element of the SVG. Each code is read from this
            // visitor's own session.
            return Regex.Match(svg, "<text[^>]*>([^<]+)</text>").Groups[1].Value;
        }

        public static Dictionary<string, object> Data(params (string Name, object Value)[] fields)
        {
            // Duplicate names throw.
            return fields.ToDictionary(f => f.Name, f => f.Value);
        }

        public static DbHelper Db()
        {
            return new DbHelper(ConnectionString, true);
        }

        public static object Scalar(string sql, params (string Name, object Value)[] parameters)
        {
            using (DbHelper db = Db())
            {
                // Each parameter is bound by name, so the SQL text uses @name placeholders.
                foreach (var p in parameters)
                    db.AddParameter(p.Name, p.Value);
                return db.ExecuteScalerSQL(sql);
            }
        }

        public static void Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using (DbHelper db = Db())
            {
                foreach (var p in parameters)
                    db.AddParameter(p.Name, p.Value);
                db.ExecuteNonQuerySQL(sql);
            }
        }

        static int counter;
        static readonly Random random = new Random();

        /// <summary>An id for a row a test inserts itself, far below the ids the site makes.</summary>
        public static int NewId()
        {
            // Locked because Random is not thread-safe and tests may run in parallel. Next's upper
            // bound is exclusive, so ids run from 1 to 999999999.
            lock (random)
                return random.Next(1, 1000000000);
        }

        /// <summary>A name no test has used in this run.</summary>
        public static string NewName(string prefix)
        {
            // The counter is unique within the process, and the time prefix separates runs. For
            // example, "member" at 14:25:30 with counter 7 gives "member1425307".
            return prefix + DateTime.Now.ToString("HHmmss") + System.Threading.Interlocked.Increment(ref counter);
        }

        /// <summary>Registers a forum member through the site; this visitor is then logged in as that member.</summary>
        public string Register(string prefix = "member", string password = "secret1")
        {
            string name = NewName(prefix);
            Ok("/Member/Register.gspx", "RegisterMember", ("data", Data(("verificationCode", VerificationCode()),
                ("username", name), ("password", password), ("email", name + "@example.com"), ("phone", "123"))));
            return name;
        }

        public static ulong UserId(string name)
        {
            return DbHelper.ParseCuid(Scalar("select id from user where name=@name", ("name", name)));
        }

        /// <summary>Makes a member a site manager (type bit 1) or forum manager (bit 2); takes effect at its next login.</summary>
        public static void SetUserType(string name, int type)
        {
            Execute("update user set type=@type where name=@name", ("type", type), ("name", name));
        }

        public void Login(string name, string password = "secret1", string expireType = "OnlyInBrowser")
        {
            Ok("/Login.gspx", "UserLogin", ("userName", name), ("password", password),
                ("verificationCode", VerificationCode()), ("expireType", expireType));
        }

        /// <summary>A registered member who is a site manager, logged in on this visitor.</summary>
        public string LoginAsManager(int type = 1)
        {
            // Register already logs this visitor in, but before the type change. The extra Login
            // starts a session that sees the new type.
            string name = Register("manager");
            SetUserType(name, type);
            Login(name);
            return name;
        }

        public string Cookie(string name)
        {
            // Answers null when the site has not set that cookie.
            Cookie cookie = Cookies.GetCookies(new Uri(Url))[name];
            return cookie == null ? null : cookie.Value;
        }
    }
}

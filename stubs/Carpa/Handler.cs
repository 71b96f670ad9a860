// Stand-in for the Carpa framework's request handling. A renderer is not rebuilt: a page request
// runs the page and writes a plain HTML view of its Context and one form per web method; a method
// call binds the form to the method's parameters and answers JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using Carpa.Web.Ajax;
using Carpa.Web.Common;
using Carpa.Web.Script.Content;
using Carpa.Web.Script.UI;

namespace Carpa.Web.Script
{
    /// <summary>
    /// ~/Folder/Name.gspx runs page (or tag) class Root.Folder.Name, where Root is the namespace of
    /// the application class; ~/Full.Type.Name.ajax calls an ajax web service;
    /// ~/VerificationCode.axd answers a new verification code as an SVG image.
    /// </summary>
    public class ScriptHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string path = context.Request.AppRelativeCurrentExecutionFilePath;
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".axd")
                WriteVerificationCode(context);
            else if (extension == ".ajax")
                CallMethod(context, Activator.CreateInstance(FindType(Path.GetFileNameWithoutExtension(path))));
            else
                ProcessScript(context, FindType(RootNamespace(context) + "." + path.Substring(2, path.Length - 7).Replace('/', '.')));
        }

        static string RootNamespace(HttpContext context)
        {
            Type type = context.ApplicationInstance.GetType();
            while (type.Namespace == "ASP" && type.BaseType != null)
                type = type.BaseType;
            return type.Namespace;
        }

        static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name, false, true);
                if (type != null)
                    return type;
            }
            throw new HttpException(404, "找不到页面：" + name);
        }

        static void ProcessScript(HttpContext context, Type type)
        {
            if (typeof(ContentControl).IsAssignableFrom(type))
            {
                RenderTag(context, type);
                return;
            }
            if (!typeof(Page).IsAssignableFrom(type))
                throw new HttpException(404, "找不到页面：" + type.FullName);

            Page page = (Page)Activator.CreateInstance(type);
            try
            {
                string method = context.Request.QueryString["Method"];
                string adapter = context.Request.QueryString["Adapter"];
                if (!CheckLogin(context, type))
                    return;
                if (method != null)
                    CallMethod(context, page);
                else if (adapter != null)
                    CallAdapter(context, type, adapter);
                else
                    RunPage(context, page);
            }
            finally
            {
                page.Finish();
            }
        }

        /// <summary>A request for a [NeedLogin] page (its view, methods or adapter) with nobody logged in goes to the login page.</summary>
        static bool CheckLogin(HttpContext context, Type type)
        {
            if (!type.IsDefined(typeof(NeedLoginAttribute), true) || Page.LoginSessionKey == null)
                return true;
            if (context.Session[Page.LoginSessionKey] != null)
                return true;
            IAlternateLogin alternate = context.ApplicationInstance as IAlternateLogin;
            if (alternate != null && alternate.CheckAlternateLogin(context))
                return true;
            context.Response.Redirect(WebUtils.ConvertUrl(Page.LoginPageUrl), false);
            return false;
        }

        static void RunPage(HttpContext context, Page page)
        {
            page.Context.IsFullRequest = true;
            page.Context.RunParams = context.Request["RunParams"];
            try
            {
                page.Initialize();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                context.Response.Clear();
                context.Response.StatusCode = 500;
                context.Response.ContentType = "text/html";
                context.Response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body><div class=\"error\">"
                    + HttpUtility.HtmlEncode(ex.Message) + "</div></body></html>");
                return;
            }
            if (!(page is BinaryContent))
                new PageView(context, page).Write();
        }

        static void CallAdapter(HttpContext context, Type pageType, string action)
        {
            Type adapterType = pageType.GetNestedTypes().First(t => typeof(DataAdapter).IsAssignableFrom(t));
            DataAdapter adapter = (DataAdapter)Activator.CreateInstance(adapterType);
            adapter.SetData(ParseJson(context.Request.Unvalidated.Form["data"]) as IHashObject ?? new HashObject());
            Answer(context, () => adapterType.GetMethod(action).Invoke(adapter, null));
        }

        /// <summary>Calls the [WebMethod] that the request names, with the form bound to its parameters.</summary>
        static void CallMethod(HttpContext context, object target)
        {
            Answer(context, () =>
            {
                MethodInfo method = target.GetType().GetMethod(context.Request.QueryString["Method"] ?? "",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (method == null || !method.IsDefined(typeof(WebMethodAttribute), true))
                    throw new HttpException(404, "找不到方法：" + context.Request.QueryString["Method"]);
                object[] arguments = method.GetParameters().Select(p => Bind(context.Request, p)).ToArray();
                return method.Invoke(target, arguments);
            });
        }

        static void Answer(HttpContext context, Func<object> call)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            object result;
            try
            {
                result = call();
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                while (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                context.Response.Clear();
                context.Response.StatusCode = 500;
                result = ex.Message;
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(serializer.Serialize(PlainValue(result)));
        }

        /// <summary>A value as JSON can carry it: database nulls as null, tables as lists of rows.</summary>
        static object PlainValue(object value)
        {
            if (value == DBNull.Value)
                return null;
            if (value is IDictionary<string, object>)
                return ((IDictionary<string, object>)value).ToDictionary(p => p.Key, p => PlainValue(p.Value));
            if (value is DataTable)
                value = PageView.ToList((DataTable)value);
            if (value is IEnumerable && !(value is string))
                return ((IEnumerable)value).Cast<object>().Select(PlainValue).ToList();
            if (value is HttpPostedFile)
                return ((HttpPostedFile)value).FileName;
            return value;
        }

        static object Bind(HttpRequest request, ParameterInfo parameter)
        {
            Type type = parameter.ParameterType;
            string text = request.Unvalidated.Form[parameter.Name] ?? request.Unvalidated.QueryString[parameter.Name];
            if (type.IsAssignableFrom(typeof(HashObject)))
            {
                HashObject data = ParseJson(text) as HashObject ?? new HashObject();
                foreach (string field in request.Files.AllKeys)
                    data[field] = request.Files[field];
                return data;
            }
            if (text == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return FromText(text, type);
        }

        /// <summary>A request value as a parameter, field or property of the given type takes it.</summary>
        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(bool))
                return text == "on" || bool.Parse(text);
            return Convert.ChangeType(text, type);
        }

        /// <summary>JSON text with its objects as HashObjects and its arrays as lists.</summary>
        internal static object ParseJson(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            return FromJson(new JavaScriptSerializer().DeserializeObject(text));
        }

        static object FromJson(object value)
        {
            IDictionary<string, object> dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                HashObject hash = new HashObject();
                foreach (var pair in dictionary)
                    hash[pair.Key] = FromJson(pair.Value);
                return hash;
            }
            object[] array = value as object[];
            if (array != null)
                return new ArrayList(array.Select(FromJson).ToArray());
            return value;
        }

        static void RenderTag(HttpContext context, Type type)
        {
            if (!Platform.GetTagLibrary("Carpa.Content").Contains(type))
                throw new HttpException(404, "没有注册的标签：" + type.FullName);
            ContentControl control = (ContentControl)Activator.CreateInstance(type);
            foreach (string name in context.Request.QueryString.AllKeys)
            {
                PropertyInfo property = name == null ? null : type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(control, FromText(context.Request.QueryString[name], property.PropertyType));
            }
            StringWriter html = new StringWriter();
            control.RenderTag(new HtmlTextWriter(html));
            context.Response.ContentType = "text/html";
            context.Response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"></head><body>");
            foreach (string include in control.Page.ScriptIncludes)
                context.Response.Write(string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", WebUtils.ConvertUrl("~/" + include)));
            context.Response.Write(html.ToString());
            context.Response.Write("</body></html>");
        }

        static void WriteVerificationCode(HttpContext context)
        {
            const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            byte[] random = new byte[4];
            using (var generator = System.Security.Cryptography.RandomNumberGenerator.Create())
                generator.GetBytes(random);
            string code = new string(random.Select(b => letters[b % letters.Length]).ToArray());
            context.Session[VerificationCode.SessionKey] = code;
            context.Response.ContentType = "image/svg+xml";
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Write("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"80\" height=\"30\">"
                + "<rect width=\"80\" height=\"30\" fill=\"#eef\"/>"
                + "<text x=\"10\" y=\"22\" font-family=\"monospace\" font-size=\"20\">" + code + "</text></svg>");
        }
    }

    /// <summary>The plain HTML view of a page: its Context values, then one form per web method.</summary>
    internal class PageView
    {
        const int PageSize = 20;
        readonly HttpContext context;
        readonly Page page;
        readonly StringBuilder html = new StringBuilder();

        public PageView(HttpContext context, Page page)
        {
            this.context = context;
            this.page = page;
        }

        public void Write()
        {
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>").Append(page.GetType().Name)
                .Append("</title></head><body><h1>").Append(page.GetType().FullName).Append("</h1><table class=\"context\">");
            foreach (var pair in page.Context.Values)
            {
                html.Append("<tr><th>").Append(HttpUtility.HtmlEncode(pair.Key)).Append("</th><td id=\"")
                    .Append(HttpUtility.HtmlAttributeEncode(pair.Key)).Append("\">");
                WriteValue(pair.Value, true);
                html.Append("</td></tr>");
            }
            html.Append("</table>");
            WriteForms();
            html.Append("</body></html>");
            context.Response.ContentType = "text/html";
            context.Response.Write(html.ToString());
        }

        void WriteForms()
        {
            var methods = page.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.IsDefined(typeof(WebMethodAttribute), true)).ToList();
            if (methods.Count == 0)
                return;
            html.Append("<p><img class=\"verificationcode\" src=\"").Append(WebUtils.ConvertUrl("~/VerificationCode.axd")).Append("\"/></p>");
            foreach (MethodInfo method in methods)
            {
                bool upload = method.GetParameters().Any(p => p.ParameterType.IsAssignableFrom(typeof(HashObject)));
                html.AppendFormat("<form method=\"post\" action=\"?Method={0}\"{1}><fieldset><legend>{0}</legend>",
                    method.Name, upload ? " enctype=\"multipart/form-data\"" : "");
                foreach (ParameterInfo parameter in method.GetParameters())
                    html.AppendFormat("<label>{0} <input name=\"{0}\"/></label> ", parameter.Name);
                if (upload)
                    html.Append("<label>File <input type=\"file\" name=\"File\"/></label> ");
                html.AppendFormat("<button type=\"submit\">{0}</button></fieldset></form>", method.Name);
            }
        }

        void WriteValue(object value, bool topLevel)
        {
            if (value == null || value == DBNull.Value)
                return;
            if (value is string)
                html.Append(HttpUtility.HtmlEncode((string)value));
            else if (value is Type)
                html.Append(HttpUtility.HtmlEncode(((Type)value).FullName));
            else if (value is IPagerDataSource)
                WritePager((IPagerDataSource)value);
            else if (value is DataTable)
                WriteRows(ToList((DataTable)value), topLevel);
            else if (value is IDictionary<string, object>)
                WriteRecord((IDictionary<string, object>)value);
            else if (value is IEnumerable)
                WriteRows(((IEnumerable)value).Cast<object>().ToList(), topLevel);
            else if (value is bool)
                html.Append((bool)value ? "true" : "false");
            else
                html.Append(HttpUtility.HtmlEncode(Convert.ToString(value)));
        }

        void WriteRecord(IDictionary<string, object> record)
        {
            html.Append("<dl>");
            foreach (var pair in record)
            {
                html.Append("<dt>").Append(HttpUtility.HtmlEncode(pair.Key)).Append("</dt><dd class=\"")
                    .Append(HttpUtility.HtmlAttributeEncode(pair.Key)).Append("\">");
                WriteValue(pair.Value, false);
                html.Append("</dd>");
            }
            html.Append("</dl>");
        }

        void WritePager(IPagerDataSource source)
        {
            SqlPagerDataSource sql = source as SqlPagerDataSource;
            if (sql != null)
            {
                foreach (string key in sql.QueryParams.Keys.ToList())
                    if (context.Request[key] != null)
                        sql.QueryParams[key] = context.Request[key];
            }
            else
            {
                // a generic source: the public fields of its query params
                FieldInfo paramsField = source.GetType().GetField("queryParams", BindingFlags.NonPublic | BindingFlags.Instance);
                object queryParams = paramsField == null ? null : paramsField.GetValue(source);
                if (queryParams != null)
                    foreach (FieldInfo field in queryParams.GetType().GetFields())
                        if (context.Request[field.Name] != null)
                            field.SetValue(queryParams, ScriptHandler.FromText(context.Request[field.Name], field.FieldType));
            }
            int pageIndex = Math.Max(1, Convert.ToInt32(context.Request["PageIndex"] ?? "1"));
            int count = source.GetCount();
            object items = source.GetItemList((pageIndex - 1) * PageSize, PageSize);
            WriteValue(items, true);
            html.AppendFormat("<p class=\"pager\">第{0}页，共{1}条</p>", pageIndex, count);
        }

        /// <summary>Writes a list as a table; at the top level every row-rendering handler of the page runs on each row first.</summary>
        void WriteRows(IList<object> rows, bool topLevel)
        {
            if (topLevel)
            {
                MethodInfo[] handlers = page.GetType()
                    .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(m => m.GetParameters().Select(p => p.ParameterType)
                        .SequenceEqual(new[] { typeof(object), typeof(RowRenderingEventArgs) })).ToArray();
                for (int i = 0; i < rows.Count; i++)
                {
                    IDictionary<string, object> row = rows[i] as IDictionary<string, object>;
                    if (row == null)
                        continue;
                    foreach (MethodInfo handler in handlers)
                    {
                        try
                        {
                            handler.Invoke(page, new object[] { this, new RowRenderingEventArgs(row, i) });
                        }
                        catch (TargetInvocationException ex)
                        {
                            throw ex.InnerException;
                        }
                    }
                }
            }
            List<string> columns = new List<string>();
            foreach (IDictionary<string, object> row in rows.OfType<IDictionary<string, object>>())
                foreach (string key in row.Keys)
                    if (!columns.Contains(key, StringComparer.OrdinalIgnoreCase))
                        columns.Add(key);
            html.Append("<table class=\"list\" border=\"1\"><tr>");
            foreach (string column in columns)
                html.Append("<th>").Append(HttpUtility.HtmlEncode(column)).Append("</th>");
            html.Append("</tr>");
            foreach (object item in rows)
            {
                html.Append("<tr>");
                IDictionary<string, object> row = item as IDictionary<string, object>;
                if (row == null)
                {
                    html.Append("<td>");
                    WriteValue(item, false);
                    html.Append("</td>");
                }
                else
                {
                    foreach (string column in columns)
                    {
                        html.Append("<td class=\"").Append(HttpUtility.HtmlAttributeEncode(column)).Append("\">");
                        WriteValue(row.ContainsKey(column) ? row[column] : null, false);
                        html.Append("</td>");
                    }
                }
                html.Append("</tr>");
            }
            html.Append("</table>");
        }

        internal static IList<object> ToList(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => (object)ToHashObject(r)).ToList();
        }

        internal static HashObject ToHashObject(DataRow row)
        {
            HashObject hash = new HashObject();
            foreach (DataColumn column in row.Table.Columns)
                hash[column.ColumnName] = row[column];
            return hash;
        }
    }
}

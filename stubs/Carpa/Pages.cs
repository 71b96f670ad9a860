// Stand-in for the Carpa framework's page classes: the code-behind base classes, their context,
// the attributes that mark web methods and pages that need a login, and the application hooks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Carpa.Web.Common;

namespace Carpa.Web.Script
{
    public interface IAlternateLogin
    {
        bool CheckAlternateLogin(HttpContext context);
    }

    public interface IDbHelperCreator
    {
        DbHelper CreateDbHelper();
    }

    public static class Settings
    {
        public static int DefaultWebRequestTimeout { get; set; }
        public static IDbHelperCreator DbHelperCreator { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class NeedLoginAttribute : Attribute
    {
    }

    /// <summary>The values a page hands to its view, and what the request says of the page.</summary>
    public class ScriptContext
    {
        internal readonly HashObject Values = new HashObject();

        public object this[string key]
        {
            get { return Values[key]; }
            set { Values[key] = value; }
        }

        /// <summary>What a template include passes to the page: the request's RunParams value.</summary>
        public string RunParams { get; internal set; }

        public bool IsFullRequest { get; internal set; }

        public HttpResponse Response
        {
            get { return HttpContext.Current.Response; }
        }

        public string ConvertUrl(string url)
        {
            return WebUtils.ConvertUrl(url);
        }
    }

    public class Page
    {
        internal static string LoginPageUrl;
        internal static string LoginSessionKey;

        readonly ScriptContext context = new ScriptContext();
        internal readonly List<string> ScriptIncludes = new List<string>();

        public static void RegisterLoginPage(string url, string sessionKey)
        {
            LoginPageUrl = url;
            LoginSessionKey = sessionKey;
        }

        public ScriptContext Context
        {
            get { return context; }
        }

        public HttpRequest Request
        {
            get { return HttpContext.Current.Request; }
        }

        public HttpResponse Response
        {
            get { return HttpContext.Current.Response; }
        }

        /// <summary>The query string and form values of the request.</summary>
        public NameValueCollection RequestParams
        {
            get
            {
                NameValueCollection values = new NameValueCollection(Request.QueryString);
                values.Add(Request.Form);
                return values;
            }
        }

        /// <summary>Page state: kept in the session for this page, and there again for its method calls.</summary>
        public object this[string key]
        {
            get { return State[key]; }
            set { State[key] = value; }
        }

        HashObject State
        {
            get
            {
                string stateKey = "__PageState:" + GetType().FullName;
                HashObject state = HttpContext.Current.Session[stateKey] as HashObject;
                if (state == null)
                {
                    state = new HashObject();
                    HttpContext.Current.Session[stateKey] = state;
                }
                return state;
            }
        }

        public virtual void Initialize()
        {
        }

        public void Redirect(string url)
        {
            Response.Redirect(WebUtils.ConvertUrl(url), true);
        }

        public void RegisterScriptResourceInclude(string path)
        {
            ScriptIncludes.Add(path);
        }

        public void RegiserWebServiceScriptInclude(string assemblyName, string typeName)
        {
            ScriptIncludes.Add(typeName + ".ajax");
        }

        /// <summary>Runs when the request is done with the page.</summary>
        internal virtual void Finish()
        {
        }
    }

    /// <summary>A page with a database helper made by Settings.DbHelperCreator and disposed after the request.</summary>
    public class DbPage : Page
    {
        DbHelper dbHelper;

        public DbHelper DbHelper
        {
            get
            {
                if (dbHelper == null)
                    dbHelper = Settings.DbHelperCreator.CreateDbHelper();
                return dbHelper;
            }
        }

        internal override void Finish()
        {
            if (dbHelper != null)
                dbHelper.Dispose();
        }
    }

    /// <summary>A page that writes its own response instead of a view.</summary>
    public class BinaryContent : Page
    {
        public void End()
        {
            Response.Flush();
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }
    }

    public class FileContent : BinaryContent
    {
    }
}

namespace Carpa.Web.Script.Content
{
    public class RowRenderingEventArgs : EventArgs
    {
        public RowRenderingEventArgs(IDictionary<string, object> rowData, int rowIndex)
        {
            RowData = rowData;
            RowIndex = rowIndex;
        }

        public IDictionary<string, object> RowData { get; private set; }
        public int RowIndex { get; private set; }
    }

    /// <summary>What a grid calls to write one row back: the row's data is in data.</summary>
    public abstract class DataAdapter
    {
        protected IHashObject data;

        internal void SetData(IHashObject rowData)
        {
            data = rowData;
        }

        public abstract void Insert();
        public abstract void Update();
        public abstract void Delete();
    }
}

namespace Carpa.Web.Ajax
{
    [AttributeUsage(AttributeTargets.Method)]
    public class WebMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class WebServiceAttribute : Attribute
    {
        public bool EnableSession { get; set; }
    }

    /// <summary>Base of the ajax web services; their [WebMethod]s are called like a page's.</summary>
    public class WebService
    {
    }
}

/*
 * Shared static helpers for the web application: session access, settings read from web.config and
 * from a config table, checks on the logged-in user, query-string parsing, LIKE-pattern escaping,
 * number formatting and small user and product lookups. Each lookup opens its own DbHelper through
 * CreateDbHelper and disposes it before returning. The login-user properties and CheckIsManager
 * all read the LoginUserInfo hash kept in the session, so they depend on CurrentSession resolving.
 * The config-table getters read a cached hash, and UpdateConfigs must fill that cache before the
 * first GetConfig call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Carpa.Web.Script;
using System.Configuration;
using Carpa.Web.Common;
using Carpa.Web.Script.UI;

namespace MisaLio
{
  public static class AppUtils
  {
    /// <summary>
    /// Names of rows in the config table, used as keys for GetConfig and GetIntConfig.
    /// </summary>
    public class SystemConfig
    {
      public const string registerScore = "registerscore";
      public const string issueScore = "issuescore";
      public const string replyScore = "replyscore";
      public const string perLoginScore = "perloginscore";
      public const string forumName = "forumname";
    }

  	/// <summary>
  	/// Fallback session, read only when there is no HttpContext; it is a single static shared by
  	/// every thread.
  	/// </summary>
  	private static ISessionGateway currentSession = null;
    public static ISessionGateway CurrentSession
    {
    	get
    	{
    	  // Inside a request, each read wraps the request's session in a new SessionGateway and
    	  // ignores the setter's value. Outside a request, the value that was set is used, and if
    	  // none was set an InvalidOperationException is thrown.
    	  HttpContext context = HttpContext.Current;
    	  if (context != null)
        {
          return new SessionGateway(context.Session);
        }
      	else if (currentSession != null)
      	  return currentSession;
      	else
      	  throw new InvalidOperationException("找不到会话");
    	}
    	set
    	{
    		currentSession = value;
    	}
    }

		/// <summary>
		/// These payment settings come straight from appSettings, so a missing key yields null.
		/// </summary>
		public static string AliPayGateWay
		{
			get
			{
				return ConfigurationManager.AppSettings["AliPayGateWay"];
			}
		}

		public static string AliPayPartner
		{
			get
			{
				return ConfigurationManager.AppSettings["AliPayPartner"];
			}
		}

		public static string AliPayKey
		{
			get
			{
				return ConfigurationManager.AppSettings["AliPayKey"];
			}
		}

    /// <summary>
    /// Cache of the config table, mapping name to value. It stays null until UpdateConfigs runs, so
    /// GetConfig throws NullReferenceException before then.
    /// </summary>
    static IHashObject configs;
		
		public static int GetIntConfig(string config, int defaultValue)
		{
			// The default goes through its string form so that one lookup path serves both cases;
			// a stored value that is not an integer makes int.Parse throw FormatException.
			return int.Parse(GetConfig(config, defaultValue.ToString()));
		}
		
		public static string GetConfig(string config, string defaultValue)
		{
			string value = GetConfig(config);
			// A stored empty string counts as missing, so a row whose value is "" still returns
			// defaultValue.
			if (value == "")
				return defaultValue;
			else
				return value;
		}

		public static string GetConfig(string config)
		{
			if (configs.ContainsKey(config))
			{
				return configs[config].ToString();
			}
			return "";
		}

		public static void UpdateConfigs(DbHelper dbHelper)
		{
			// The new set is built in a local hash and the static reference is swapped only at the
			// end, so readers see either the old set or the complete new one, never a partly
			// filled one. If two rows share a name, the later row wins.
			IHashObject configs = new HashObject();
			IHashObjectList dt = dbHelper.Select("select * from config");
			foreach (IHashObject row in dt)
			{
				configs[row["name"].ToString()] = row["value"];
			}
			AppUtils.configs = configs;
		}

		public static void AssertNotNull(object o, string message)
		{
			if (o == null)
			{
				throw new Exception(message);
			}
		}

		public static void AssertNotZero(ulong id, string message)
		{
			if (id == 0)
			{
				throw new Exception(message);
			}
		}

		public static void CheckIsManagerEditor()
		{
			CheckIsManager("只有管理员才能编辑!");
		}

		/// <summary>
		/// Throws when LoginUserIsManager is false, which includes the case where nobody is logged
		/// in.
		/// </summary>
		public static void CheckIsManager(string message)
		{
			if (!LoginUserIsManager)
			{
				throw new Exception(message);
			}
		}

		public static string ConnectionString
		{
			get
			{
				return ConfigurationManager.ConnectionStrings["MisaLioDbConn"].ConnectionString;
			}
		}
		
		public static DbHelper CreateDbHelper()
		{
			// Returns a new helper on each call; callers wrap it in using so it is disposed.
			return new DbHelper(ConnectionString, true);
		}

		public static ulong GetUserId(string userName)
		{
			using (DbHelper dbHelper = AppUtils.CreateDbHelper())
			{
				dbHelper.AddParameter("@name", userName);
				IHashObjectList dt = dbHelper.Select("select id from user where name=@name limit 1");
				// Returns 0 when no user has that name, and callers such as FulfillOrder treat 0
				// as not found.
				if (dt.Count == 0) return 0;
				return DbHelper.ParseCuid(dt[0]["id"]);
			}
		}

		public static bool IsValidUser(ulong userId)
		{
			using (DbHelper dbHelper = AppUtils.CreateDbHelper())
			{
				dbHelper.AddParameter("@id", userId);
				IHashObjectList dt = dbHelper.Select("select id from user where id=@id limit 1");
				if (dt.Count == 0) return false;
				return true;
			}
		}

		public static bool IsAgentUser(ulong userId)
		{
			using (DbHelper dbHelper = AppUtils.CreateDbHelper())
			{
				dbHelper.AddParameter("@id", userId);
				IHashObjectList dt = dbHelper.Select("select isagent from user where id=@id limit 1");
				if (dt.Count == 0) return false;
				// Returns false both for an unknown id and for a user whose isagent is false; the
				// cast needs the column to come back as a boxed bool.
				return (bool)dt[0]["isagent"];
			}
		}

    public static string ConvertToAbsoluteUrl(string url)
    {
    	if (url.Contains("http")) return url;
    	return string.Format("{0}://{1}{2}",
    	                     HttpContext.Current.Request.Url.Scheme, 
    	                     HttpContext.Current.Request.Url.Authority,
                           WebUtils.ConvertUrl(url));
    }

	  public static IHashObject CreatePathObject(string[] paths, string[] urls)
	  {
	    return CreatePathObject(paths, urls, new string[0]);
	  }

	  /// <summary>
	  /// Always writes path1..path4, havepath1..4 and isurl1..4, while url and cssClass keys are
	  /// written only for the entries supplied; paths beyond four are dropped, but count still
	  /// holds the full length. For example, paths {"A","B"} with urls {"/"} give path1 "A", url1
	  /// "/", isurl1 true, path2 "B", isurl2 false, then path3 null and havepath3 false.
	  /// </summary>
	  public static IHashObject CreatePathObject(string[] paths, string[] urls, string[] cssClasses)
	  {
      IHashObject obj = new HashObject();
      obj["count"] = paths.Length;
      for (int i = 0; i < 4; i++)
      {
        string index = (i+1).ToString();
        obj["path"+index] = i < paths.Length ? paths[i] : null;
        obj["havepath"+index] = obj["path"+index] != null;
        if (i < urls.Length)
        {
          obj["url"+index] = urls[i];
        }
        obj["isurl"+index] = obj.ContainsKey("url"+index) && obj["url"+index] != null;
        if (i < cssClasses.Length)
        {
          obj["cssClass"+index] = cssClasses[i];
        }
      }
      return obj;
	  }

    public static IHashObject LoginUserInfo
    {
      get
      {
        // A missing session entry yields a fresh empty hash, so every getter below finds no keys
        // and falls back to its default.
        IHashObject info = (IHashObject)CurrentSession["LoginUserInfo"];
        if (info == null)
          return new HashObject();
        return info;
      }
    }

    public static bool LoginUserIsManager
    {
      get
      {
        IHashObject info = LoginUserInfo;
        if (info.ContainsKey("type"))
          return ((int)info["type"] & (int)Member.MemberPower.SiteManager) != 0;
        return false;
      }
    }

    public static bool LoginUserIsForumManager
    {
      get
      {
        IHashObject info = LoginUserInfo;
        if (info.ContainsKey("type"))
          return ((int)info["type"] & (int)Member.MemberPower.ForumManager) != 0;
        return false;
      }
    }

    public static ulong LoginUserId 
    {
      get
      {
        IHashObject info = LoginUserInfo;
        if (info.ContainsKey("id"))
          return (ulong)info["id"];
        return 0;
      }
    }
    
    public static string LoginUserName 
    {
      get
      {
        IHashObject info = LoginUserInfo;
        if (info.ContainsKey("name"))
          return (string)info["name"];
        return string.Empty;
      }
    }
    
    public static bool HasLogin 
    {
      get
      {
        ulong id = LoginUserId;
        // Login is judged only by a nonzero id, so an empty session means not logged in.
        return id != 0;
      }
    }

		/// <summary>
		/// "a=1&amp;&amp;b=2" gives {a:1, b:2}, skipping the empty field between the two '&amp;'.
		/// Only the text between the first and second '=' is kept, so "k=x=y" gives "x". Fields
		/// with an empty name are skipped, and a repeated name throws ArgumentException from
		/// Dictionary.Add.
		/// </summary>
		public static IDictionary<string, string> ParseUrlParams(string paramText)
		{
			IDictionary<string, string> result = new Dictionary<string,string>();
			string[] fields = paramText.Split('&');
			foreach (string field in fields)
			{
				if (string.IsNullOrEmpty(field)) continue;
        string[] nameValue = field.Split('=');
        string name = nameValue[0];
        string value = nameValue[1];
        if (!string.IsNullOrEmpty(name))
         	result.Add(name, value);
			}
			return result;
		}

    public static string GetLikeStr(string str)
    {
      str = GetValidateStr(str);
      // "50%" becomes "%50\%%", so a literal percent sign matches only itself inside the
      // contains-pattern.
      return string.Format("%{0}%", str);
    }

    public static string GetLeftLikeStr(string str)
    {
      return str + "%";
    }

    public static string GetValidateStr(string str)
    {
      // Backslashes are doubled before percent signs are escaped, so the backslash added in front
      // of each % is not doubled again: "a\%" becomes "a\\\%".
      str = str.Replace(@"\", @"\\");
      str = str.Replace("%", @"\%");
      return str;
    }

    public static string DecimalToStr(decimal d)
    {
      // Always prints at least one integer digit and at most four decimals, dropping trailing
      // zeros: 12.5000m gives "12.5" and 0.00001m gives "0".
      return d.ToString("#############0.####");
    }

    public static decimal Round(decimal d, int decimals)
    {
      // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3, where the default
      // rounding would give 2 and -2.
      return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
    }

    public static decimal Round(decimal d)
    {
      return Round(d, 4);
    }

    public static Exception HandleSoapException(Exception ex)
    {
      if (ex is System.Web.Services.Protocols.SoapException)
      {
        string message = ex.Message;
        // Keeps the word after the second colon, or after the first if there is only one: "a: b:
        // Msg rest" becomes "Msg". A message with no colon is kept whole, and other exception
        // types are returned unchanged.
        int index = message.IndexOf(":");
        if (index >= 0)
        {
          int index2 = message.IndexOf(":", index+1);
          if (index2 >= 0)
          {
            index = index2;
          }
          message = message.Substring(index+1).Trim();
          index = message.IndexOf(" ");
          if (index > 0)
          {
            message = message.Substring(0, index).Trim();
          }
        }
        return new Exception(message);
      }
      else
        return ex;
    }
    
    public static void CheckBrowser(HttpRequest request)
    {
      string browserType = request.Browser.Type;
      // Only the exact Browser.Type values "IE6" and "IE7" pass; every other value throws.
      if (browserType != "IE6" && browserType != "IE7")
        throw new Exception("本网站目前仅仅支持IE6、IE7浏览器！");
    }

    public static bool Live800Enabled
    {
      get
      {
        // Convert.ToBoolean returns false for a null string, so a missing key means false; any
        // text other than "true" or "false" throws FormatException.
        return Convert.ToBoolean(ConfigurationManager.AppSettings["Live800Enabled"]);
      }
    }

    public static bool ForumReadOnly
    {
      get
      {
        return Convert.ToBoolean(ConfigurationManager.AppSettings["ForumReadOnly"]);
      }
    }

    public static string Get51laScript(bool pageNeed51la)
    {
      // The tracking markup is returned only when both the page asks for it and the 51laEnabled
      // setting is true; otherwise the result is empty.
      if (!pageNeed51la)
        return string.Empty;
      bool enabled = Convert.ToBoolean(ConfigurationManager.AppSettings["51laEnabled"]);
      if (!enabled)
        return string.Empty;
      return 
        @"<script language='javascript' type='text/javascript' src='http://js.users.51.la/YOUR_51LA_SITE_ID.js'></script>
                      <noscript>
                        <a href='http://www.51.la/?YOUR_51LA_SITE_ID' target='_blank'>
                          <img alt='&#x6211;&#x8981;&#x5566;&#x514D;&#x8D39;&#x7EDF;&#x8BA1;' src='http://img.users.51.la/YOUR_51LA_SITE_ID.asp' style='border:none;margin-top:8px;' />
                        </a>
                      </noscript>";
    }

    public static bool IsIntranet
    {
      get
      {
        return Convert.ToBoolean(ConfigurationManager.AppSettings["IsIntranet"]);
      }
    }

    public static string GetShortString(string str, int length)
    {
      // null and "" are returned as they are. For example, ("abcdef", 3) gives "abc...", so the
      // result can be up to length + 3 characters long.
      if (string.IsNullOrEmpty(str))
        return str;
      if (str.Length <= length)
        return str;
      return str.Substring(0, length) + "...";
    }
    
    public static T FetchValue<T>(IDictionary<string, object> data, string key)
    {
      return FetchValue<T>(data, key, null);
    }

    public static T FetchValue<T>(IDictionary<string, object> data, string key, object defaultValue)
    {
      object result = null;
      if (data.ContainsKey(key))
      {
        result = data[key];
        if (result == DBNull.Value)
          result = null;
      }
      // A missing key or a DBNull value falls back to defaultValue. Without a default, value types
      // get boxed int 0 before conversion, so FetchValue<decimal> gives 0m; strings get ""; other
      // reference types stay null.
      if (result == null)
      {
        if (defaultValue != null)
          result = defaultValue;
        else if (typeof(T).IsSubclassOf(typeof(ValueType)))
          result = 0;
        else if (typeof(T) == typeof(string))
          result = string.Empty;
      }
        
      return (T)Convert.ChangeType(result, typeof(T));
    }

    public static void CheckError(bool isError, string errorText)
    {
      if (isError)
        throw new Exception(errorText);
    }

    public static void CheckVerifyCode(string verifycode)
    {
      // null or empty input always fails; anything else must equal VerificationCode.LastValue
      // exactly, case included.
      if (string.IsNullOrEmpty(verifycode) ||
          VerificationCode.LastValue != verifycode)
      {
        throw new Exception("验证码不正确");
      }
    }

    public static void CheckVerifyCode(IHashObject data, string verifycodeKey)
    {
      string verifycode = FetchValue<string>(data, verifycodeKey);
      CheckVerifyCode(verifycode);
    }

    public static void CheckVerifyCode(IHashObject data)
    {
      CheckVerifyCode(data, "verifycode");
    }

    public static IHashObjectList LoadProductList()
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        // Only enabled products, sorted by orderindex; LoadTryProductList filters on tryenabled
        // instead.
        IHashObjectList list = dbHelper.Select("select * from product where enabled=1 order by orderindex");
        return list;
      }
    }

    public static IHashObjectList LoadTryProductList()
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        IHashObjectList list = dbHelper.Select("select * from product where tryenabled=1 order by orderindex");
        return list;
      }
    }

    public static IHashObject LoadProduct(ulong productId)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("id", productId);
        return dbHelper.SelectSingleRow("select * from product where id=@id");
      }
    }
  }
}

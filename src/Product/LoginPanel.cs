/*
 * Login panel for hosted products. Initialize fills the form from the ProductId request parameter
 * or, without one, from the MisaLioLogin cookie, and loads earlier user names from the
 * MisaLioLoginName cookie. GetProductLoginUrl checks the verification code, lets the product's
 * ProductHelper check the credentials and build the login URL, and updates the cookies: the name
 * list on every call, the login cookie only when rememberme is true.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using System.Web.Security;
using MisaLio.Shop;
using NarniaServiceCenter;
using System.Web;

namespace MisaLio.Product
{
    public class LoginPanel : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["productList"] = AppUtils.LoadProductList();
            Context["nameList"] = CookieNameList();

            // A missing IsLoginForm value converts to false; a non-boolean string such as "1"
            // makes Convert.ToBoolean throw FormatException.
            bool IsLoginFinished = Convert.ToBoolean(Request["IsLoginForm"]);
            ulong productId = DbHelper.ParseCuid(Request["ProductId"]);
            IHashObject dataItem = new HashObject();
            // An explicit product id wins: only productid is set, and rememberme stays false only
            // if IsLoginForm forces it below.
            if (productId != 0)
            {
                dataItem["productid"] = productId;
            }
            else
            {
                // Without an id, rememberme defaults to true and productid to null; a MisaLioLogin
                // cookie then overrides all four values, productid arriving as decoded text rather
                // than a number.
                dataItem["rememberme"] = true;
                dataItem["productid"] = null;
                HttpCookie Cookie = Request.Cookies["MisaLioLogin"];
                if (Cookie != null)
                {
                    dataItem["productid"] = HttpUtility.UrlDecode(Cookie["productid"]);
                    dataItem["companyname"] = HttpUtility.UrlDecode(Cookie["companyname"]);
                    dataItem["username"] = HttpUtility.UrlDecode(Cookie["username"]);
                    dataItem["rememberme"] = Convert.ToBoolean(Cookie["rememberme"]);
                }
            }
            // When IsLoginForm is true the remember-me option is hidden and forced off, whatever
            // the cookie held.
            dataItem["remembermeVisisble"] = !IsLoginFinished;
            if (IsLoginFinished)
            {
                dataItem["rememberme"] = false;
            }

            Context["data"] = dataItem;
            Context["btn_bgimage"] = AppUtils.ConvertToAbsoluteUrl("~/images/logindl.gif");
        }

        [WebMethod]
        public HashObject GetProductLoginUrl(HashObject data)
        {
            AppUtils.CheckVerifyCode(data);
            ulong productId = AppUtils.FetchValue<ulong>(data, "productid");
            string companyName = AppUtils.FetchValue<string>(data, "companyname");
            string userName = AppUtils.FetchValue<string>(data, "username");
            string password = AppUtils.FetchValue<string>(data, "password");
            bool rememberme = AppUtils.FetchValue<bool>(data, "rememberme");

            HashObject retData = new HashObject();
            ProductHelper ph = ProductHelper.GetHelper(productId,AppUtils.ConnectionString);
            string msg = ph.LoginCheck(companyName, userName, password);
            // The message from LoginCheck does not stop the flow: the name list and cookie are
            // updated and the URL built regardless, and msg is returned next to url.
            AddNameToList(userName, CookieNameList());
            if (rememberme) WriteToCookie(productId, companyName, userName);

            retData["url"] = ph.BuildLoginUrl(companyName,userName,password);
            retData["msg"] = msg;

            return retData;
        }

        /// <summary>
        /// Stores product id, URL-encoded company and user names and rememberme=true for five days;
        /// Initialize reads and decodes these same keys.
        /// </summary>
        void WriteToCookie(ulong productId, string companyName, string userName)
        {
            HttpCookie Cookie = new HttpCookie("MisaLioLogin");
            Cookie["productid"] = productId.ToString();
            Cookie["companyname"] = HttpUtility.UrlEncode(companyName);
            Cookie["username"] = HttpUtility.UrlEncode(userName);
            Cookie["rememberme"] = true.ToString();
            Cookie.Expires = DateTime.Now.AddDays(5);
            HttpContext.Current.Response.Cookies.Add(Cookie);
        }

        /// <summary>
        /// Returns one row per entry of the pipe-separated cookie value, e.g. "a|b" gives rows a
        /// and b; with no cookie the empty string splits into one empty name, so the list always
        /// has at least one row.
        /// </summary>
        IHashObjectList CookieNameList()
        {
            HttpCookie Cookie = Request.Cookies["MisaLioLoginName"];
            string nameList = string.Empty;
            if (Cookie != null)
            {
                nameList = HttpUtility.UrlDecode(Cookie["NameList"]);
            }
            string[] names = nameList.Split('|');
            IHashObjectList Items = new HashObjectList();
            foreach (string name in names)
            {
                HashObject data = new HashObject();
                data["name"] = name;
                Items.Add(data);
            }
            return Items;
        }

        /// <summary>
        /// Rewrites the name-list cookie for 30 days with name in front, e.g. rows [b, a, c] and
        /// name a give "a|b|c"; an empty name leaves the cookie untouched.
        /// </summary>
        void AddNameToList(string name, IHashObjectList data)
        {
            if (string.IsNullOrEmpty(name)) return;
            string nameList = string.Empty;

            // Walks backwards so RemoveAt does not shift rows that are still to be checked; the
            // empty row CookieNameList makes for a missing cookie goes here too.
            for (int i = data.Count - 1; i >= 0; i--) // 移除空的纪录和重名的纪录
            {
                if (data[i]["name"].ToString() == "")
                {
                    data.RemoveAt(i);
                }
                else if (data[i]["name"].ToString() == name)
                {
                    data.RemoveAt(i);
                }
            }
            // When ten or more rows remain, only the last one is dropped before the new name is
            // put in front.
            if (data.Count >= 10) data.RemoveAt(data.Count - 1);

            for (int i = 0; i < data.Count; i++)
            {
                if (nameList == "")
                    nameList = data[i]["name"].ToString();
                else
                    nameList += "|" + data[i]["name"].ToString();
            }

            // With no other names left the cookie holds just the new name, without a separator.
            nameList = nameList == "" ? name : name + "|" + nameList;

            HttpCookie Cookie = new HttpCookie("MisaLioLoginName");
            Cookie["NameList"] = HttpUtility.UrlEncode(nameList);
            Cookie.Expires = DateTime.Now.AddDays(30);
            HttpContext.Current.Response.Cookies.Add(Cookie);
        }

    }
}

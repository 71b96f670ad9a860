// Stand-in for the products' service center client. It keeps the registered companies of each
// product in memory (admin, password, e-mail, users, recommender, charges) and does the real checks
// on them; the product's own row (its login address) comes from the site's database.
using System;
using System.Collections;
using System.Collections.Generic;
using Carpa.Common;
using Carpa.Web.Script;

namespace NarniaServiceCenter.PS
{
    public class InvokeResult
    {
        public string Result { get; set; }
        public string Message { get; set; }
    }
}

namespace NarniaServiceCenter
{
    public class ProductHelper
    {
        static readonly Dictionary<ulong, Dictionary<string, HashObject>> companiesOfProducts = new Dictionary<ulong, Dictionary<string, HashObject>>();

        readonly IHashObject product;
        readonly Dictionary<string, HashObject> companies;

        ProductHelper(IHashObject product, Dictionary<string, HashObject> companies)
        {
            this.product = product;
            this.companies = companies;
        }

        public static ProductHelper GetHelper(ulong productId, string connectionString)
        {
            IHashObject product;
            using (DbHelper dbHelper = new DbHelper(connectionString, true))
            {
                dbHelper.AddParameter("@id", productId);
                product = dbHelper.SelectFirstRow("select * from product where id=@id");
            }
            if (product == null)
                throw new Exception("找不到产品！");
            lock (companiesOfProducts)
            {
                Dictionary<string, HashObject> companies;
                if (!companiesOfProducts.TryGetValue(productId, out companies))
                    companiesOfProducts[productId] = companies = new Dictionary<string, HashObject>();
                return new ProductHelper(product, companies);
            }
        }

        HashObject FindCompany(string companyName)
        {
            lock (companies)
            {
                HashObject company;
                companies.TryGetValue(companyName ?? "", out company);
                return company;
            }
        }

        HashObject GetCompany(string companyName)
        {
            HashObject company = FindCompany(companyName);
            if (company == null)
                throw new Exception(string.Format("公司【{0}】没有注册{1}！", companyName, product["name"]));
            return company;
        }

        /// <summary>What callers see of a company: everything but the passwords and the users.</summary>
        static HashObject PublicInfo(HashObject company)
        {
            HashObject info = new HashObject(company);
            info.Remove("adminpassword");
            info.Remove("users");
            return info;
        }

        public PS.InvokeResult Register(HashObject data)
        {
            string companyName = Convert.ToString(data["companyname"]).Trim();
            string adminName = Convert.ToString(data["adminname"]).Trim();
            PS.InvokeResult result = new PS.InvokeResult { Result = "error" };
            if (companyName == "" || adminName == "")
                result.Message = "公司名称和管理员名称不能为空！";
            else
            {
                lock (companies)
                {
                    if (companies.ContainsKey(companyName))
                        result.Message = string.Format("公司【{0}】已经注册，请换一个公司名称！", companyName);
                    else
                    {
                        HashObject company = new HashObject();
                        company["companyid"] = DbHelper.NewCuid();
                        company["profileid"] = DbHelper.NewCuid();
                        company["companyname"] = companyName;
                        company["type"] = data.ContainsKey("type") ? Convert.ToInt32(data["type"]) : 1;
                        company["adminname"] = adminName;
                        company["adminpassword"] = Convert.ToString(data["adminpassword"]);
                        company["email"] = Convert.ToString(data["email"]);
                        company["contactor"] = Convert.ToString(data["contactor"]);
                        company["phone"] = Convert.ToString(data["phone"]);
                        company["recommenderid"] = DbHelper.ParseCuid(data["recommenderid"]);
                        company["charges"] = new ArrayList();
                        company["users"] = new List<string> { adminName };
                        companies[companyName] = company;
                        result.Result = "ok";
                        result.Message = string.Format("公司【{0}】注册{1}成功！", companyName, product["name"]);
                    }
                }
            }
            return result;
        }

        /// <summary>Checks a user's login; answers the welcome that the login panel shows.</summary>
        public string LoginCheck(string companyName, string userName, string password)
        {
            HashObject company = GetCompany(companyName);
            if (!((List<string>)company["users"]).Contains(userName))
                throw new Exception(string.Format("公司【{0}】没有用户【{1}】！", companyName, userName));
            if ((string)company["adminpassword"] != (password ?? ""))
                throw new Exception("密码不正确！");
            return string.Format("欢迎使用{0}！", product["name"]);
        }

        public string BuildLoginUrl(string companyName, string userName, string password)
        {
            return string.Format("{0}?CompanyName={1}&UserName={2}&Token={3}", product["loginurl"],
                Uri.EscapeDataString(companyName), Uri.EscapeDataString(userName),
                StringUtils.Encrypt(companyName + "\n" + userName + "\n" + password));
        }

        public IHashObject GetCompanyInfo(string companyName)
        {
            HashObject company = FindCompany(companyName);
            return company == null ? null : PublicInfo(company);
        }

        public IHashObjectList GetCompanyUsers(string companyName)
        {
            HashObjectList users = new HashObjectList();
            foreach (string name in (List<string>)GetCompany(companyName)["users"])
                users.Add(new HashObject(new[] { "name" }, new object[] { name }));
            return users;
        }

        public IHashObject CheckCompanyAdminPower(string companyName, string adminName)
        {
            HashObject company = GetCompany(companyName);
            if ((string)company["adminname"] != adminName)
                throw new Exception(string.Format("【{0}】不是公司【{1}】的管理员！", adminName, companyName));
            return PublicInfo(company);
        }

        public IHashObject CheckCompanyAdminPower(string companyName, string adminName, string adminPassword)
        {
            IHashObject info = CheckCompanyAdminPower(companyName, adminName);
            if ((string)GetCompany(companyName)["adminpassword"] != (adminPassword ?? ""))
                throw new Exception("管理员密码不正确！");
            return info;
        }

        public void ModifyAdminPassword(string companyName, string newPassword)
        {
            GetCompany(companyName)["adminpassword"] = newPassword ?? "";
        }

        public void ModifyCompanyRecommender(string companyName, ulong recommenderId)
        {
            GetCompany(companyName)["recommenderid"] = recommenderId;
        }

        /// <summary>A new unpaid order of the product, with one item of the chosen goods when one is given.</summary>
        public IHashObject BuildNewOrder(ulong goodsInnerId, int type, IHashObject productInfo, IHashObjectList companyUserInfos)
        {
            HashObject order = new HashObject();
            order["id"] = DbHelper.NewCuid();
            order["type"] = 1;
            order["productid"] = productInfo["id"];
            order["status"] = 0;
            order["total"] = 0m;
            order["postinvoice"] = false;
            ArrayList items = new ArrayList();
            if (goodsInnerId != 0)
                items.Add(new HashObject(new[] { "goodsid", "qty", "companytype" }, new object[] { goodsInnerId, 1, type }));
            order["items"] = items;
            return order;
        }

        /// <summary>Checks that an order can be charged: it has items, each for a registered company.</summary>
        public void ChargeCheck(IHashObject order)
        {
            IList items = (IList)order["items"];
            if (items == null || items.Count == 0)
                throw new Exception("订单中没有购买任何商品！");
            foreach (IDictionary<string, object> item in items)
                GetCompany(Convert.ToString(item["companyname"]));
        }

        /// <summary>
        /// Charges the companies of a paid order. fixedOp 1 fixes the order's recommender on the
        /// company (its first order), 0 keeps the company's recommender, -1 has none to fix.
        /// </summary>
        public void Charge(IHashObject order, int fixedOp)
        {
            ChargeCheck(order);
            foreach (IDictionary<string, object> item in (IList)order["items"])
            {
                HashObject company = GetCompany(Convert.ToString(item["companyname"]));
                lock (company)
                {
                    ((ArrayList)company["charges"]).Add(new HashObject(new[] { "orderid", "goodsid", "qty", "total" },
                        new object[] { order["id"], item["goodsid"], item["qty"], item["total"] }));
                    if (fixedOp == 1)
                        company["recommenderid"] = DbHelper.ParseCuid(order["recommenderid"]);
                }
            }
        }
    }
}

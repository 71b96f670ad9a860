/*
 * Drives the shop end to end through a running site. Helpers register a buyer company, scrape the
 * order id that InputOrder.gspx shows, post the order, and pay it through Bill99Mock.gspx using
 * the same cookie session. Notice builds a gateway notice signed the way the site checks it, so
 * tests can send wrong keys, failed results or wrong amounts. Each test opens its own Site
 * visitors, so session state stays separate. Rows stay in the shared database, so each test uses
 * fresh company and member names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using MisaLio.Shop;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>The shop: company check, order, payment through the gateway mock, recommenders and referred sales.</summary>
    public class ShopTests
    {
        /// <summary>
        /// The admin is always "boss", and the password defaults to the "pw1" that Repay sends.
        /// </summary>
        static string NewCompany(Site site, string adminPassword = "pw1")
        {
            string company = Site.NewName("买家公司");
            ProductTests.RegisterCompany(site, 1, company, "boss", adminPassword);
            return company;
        }

        /// <summary>Fills in an order on InputOrder and creates it; answers the order id.</summary>
        static string CreateOrder(Site site, string company, string recommenderName = "", params (int Goods, int Qty)[] items)
        {
            // The id is read from the page before anything is posted; CreateOrder then posts that
            // same id back.
            string page = site.Page("/Shop/InputOrder.gspx?ProductId=1&CompanyName=" + Uri.EscapeDataString(company) + "&GoodsInnerId=1001");
            string orderId = Regex.Match(page, "<td id=\"order\"><dl><dt>id</dt><dd class=\"id\">(\\d+)</dd>").Groups[1].Value;
            // Price 1 and total 1 are deliberately wrong. The tests check that the saved order
            // takes its prices from the goods.
            var order = Site.Data(("id", orderId), ("type", 1), ("productid", 1), ("total", 1), ("recommendername", recommenderName),
                ("items", items.Select(i => (object)Site.Data(("goodsid", i.Goods), ("qty", i.Qty), ("price", 1))).ToArray()));
            site.Ok("/Shop/InputOrder.gspx", "CreateOrder", ("data", order));
            return orderId;
        }

        /// <summary>Pays the session's order through the gateway mock, as the buyer's browser does.</summary>
        static string Pay(Site site)
        {
            site.Ok("/Shop/SelectPayment.gspx", "UpdateOrderPaymentType", ("paymentType", 1));
            var fields = (Dictionary<string, object>)site.Ok("/Shop/SelectPayment.gspx", "PrepareBill99SendInfo");
            // A separate HttpClient shares the visitor's CookieContainer, so the mock sees the
            // same session as the site. Its Pay method then answers the redirect url.
            using (HttpResponseMessage mock = new HttpClient(new HttpClientHandler { CookieContainer = site.Cookies }).PostAsync(Site.Url + "/Shop/Bill99Mock.gspx",
                new FormUrlEncodedContent(fields.ToDictionary(f => f.Key, f => (string)f.Value))).Result)
                Assert.Equal(200, (int)mock.StatusCode);
            return (string)site.Ok("/Shop/Bill99Mock.gspx", "Pay");
        }

        static string Buy(Site site, string company, string recommenderName = "", params (int, int)[] items)
        {
            // With no items given, the order is one unit of goods 1001.
            string orderId = CreateOrder(site, company, recommenderName, items.Length == 0 ? new[] { (1001, 1) } : items);
            Assert.EndsWith("/Shop/Bill99Show.gspx?Result=ok", Pay(site));
            return orderId;
        }

        /// <summary>The merchant key of the site's settings.</summary>
        static readonly string SiteKey = System.Xml.Linq.XDocument.Load(FileTests.WebRoot + "/web.config").Descendants("add")
            .Single(setting => (string)setting.Attribute("key") == "Bill99Key").Attribute("value").Value;

        /// <summary>The gateway's notice for an order, signed as the gateway signs it.</summary>
        static string Notice(string orderId, string amount, string payResult = "10", string key = null)
        {
            // The order of these pairs is the order they are signed in; reordering them changes
            // signMsg. The amount is in hundredths: one goods 1001 at 600 gives "60000". errCode
            // is filled only when payResult is not "10".
            var fields = new[] { ("merchantAcctId", "m"), ("version", "v2.0"), ("language", "1"), ("signType", "1"), ("payType", "00"), ("bankId", "CBK"),
                ("orderId", orderId), ("orderTime", "20260101010101"), ("orderAmount", amount), ("dealId", "1"), ("bankDealId", "2"), ("dealTime", "20260101010101"),
                ("payAmount", amount), ("fee", "2"), ("ext1", ""), ("ext2", ""), ("payResult", payResult), ("errCode", payResult == "10" ? "" : "30001") };
            // appendParam drops ext1, ext2 and an empty errCode from the signed text. The query
            // string below still carries them, as "ext1=" and so on.
            string source = fields.Aggregate("", (s, f) => Bill99Utils.appendParam(s, f.Item1, f.Item2));
            // The key is appended last, as "&key=…", and the whole text is hashed. Passing a
            // different key gives a signature the site must reject.
            string sign = Bill99Utils.GetMD5(Bill99Utils.appendParam(source, "key", key ?? SiteKey), "utf-8");
            return "/Shop/Bill99Receive.gspx?" + string.Join("&", fields.Select(f => f.Item1 + "=" + f.Item2)) + "&signMsg=" + sign;
        }

        [Fact]
        public void CheckCompanyKnowsRegisteredCompaniesOnly()
        {
            using (Site site = new Site())
            {
                string company = NewCompany(site);
                Assert.Contains("/Product/Register.gspx?ProductId=1", site.Page("/Shop/InputCompany.gspx?ProductId=1&CompanyName=" + Uri.EscapeDataString(company)));
                // The registered name passes, a name with an extra character is refused, and a
                // wrong verification code is refused. A fresh code is read for each call.
                site.Ok("/Shop/InputCompany.gspx", "CheckCompanyExists", ("productId", 1), ("companyName", company), ("verifyCode", site.VerificationCode()));
                Assert.Equal((500, (object)"公司名错误，请确认您输入的是正确的公司名！"), site.Call("/Shop/InputCompany.gspx", "CheckCompanyExists", ("productId", 1), ("companyName", company + "x"), ("verifyCode", site.VerificationCode())));
                Assert.Equal((500, (object)"验证码不正确"), site.Call("/Shop/InputCompany.gspx", "CheckCompanyExists", ("productId", 1), ("companyName", company), ("verifyCode", "x")));
            }
        }

        [Fact]
        public void OrderTakesPricesFromTheGoodsAndIsSavedUnpaidOnce()
        {
            using (Site site = new Site())
            {
                string company = NewCompany(site);
                string page = site.Page("/Shop/InputOrder.gspx?ProductId=1&CompanyName=" + Uri.EscapeDataString(company) + "&GoodsInnerId=1001");
                Assert.Contains("<dd class=\"contactor\">张三</dd>", page);
                Assert.Contains("<dd class=\"contactorphone\">010-1234</dd>", page);
                Assert.Contains("G3 短信100条", page);
                Assert.Contains("(空)", page);
                Assert.Contains("<td id=\"needInputRecommender\">true</td>", page);
                Assert.Contains("<td id=\"invoicePrice\">10</td>", page);
                Assert.Contains("<td class=\"name\">boss</td>", page);

                Assert.Equal((500, (object)"推荐人【没有这个人】不存在！"), site.Call("/Shop/InputOrder.gspx", "CreateOrder", ("data", Site.Data(("id", 1), ("productid", 1), ("recommendername", "没有这个人"), ("items", new object[0])))));
                // A foreign unpaid order aged 31 minutes. After the next CreateOrder, no unpaid
                // order older than 30 minutes may remain.
                Site.Execute("insert into orders (id, type, status, createtime) values (@id, 1, 0, date_sub(now(), interval 31 minute))", ("id", Site.NewId()));
                // Goods 0 adds nothing: two of goods 1001 at 600 give the total of 1200 checked
                // next, and only one item row has price 600.
                string orderId = CreateOrder(site, company, "", (1001, 2), (0, 5));
                Assert.Equal(1200m, Convert.ToDecimal(Site.Scalar("select total from orders where id=@id and status=0", ("id", orderId))));
                Assert.Equal(1L, Convert.ToInt64(Site.Scalar("select count(*) from orderitems where orderid=@id and price=600", ("id", orderId))));
                Assert.Equal(0L, Convert.ToInt64(Site.Scalar("select count(*) from orders where status=0 and createtime<date_sub(now(), interval 30 minute)")));
                Assert.Contains(orderId, site.Page("/Shop/SelectPayment.gspx"));
                // A second CreateOrder with the id already saved is refused.
                var again = site.Call("/Shop/InputOrder.gspx", "CreateOrder", ("data", Site.Data(("id", orderId), ("productid", 1), ("items", new object[] { Site.Data(("goodsid", 1001), ("qty", 1)) }))));
                Assert.StartsWith("不能重复提交同一订单", (string)again.Value);
            }
        }

        [Fact]
        public void PurchaseRunsFromTheOrderThroughTheGatewayMockToThePaidOrder()
        {
            using (Site site = new Site())
            {
                string company = NewCompany(site);
                string orderId = CreateOrder(site, company, "", (1001, 2));
                site.Ok("/Shop/SelectPayment.gspx", "UpdateOrderPaymentType", ("paymentType", 1));
                var fields = (Dictionary<string, object>)site.Ok("/Shop/SelectPayment.gspx", "PrepareBill99SendInfo");
                // 1200 in hundredths. The signature here is expected in uppercase hex, unlike
                // GetMD5's lowercase output.
                Assert.Equal("120000", fields["orderAmount"]);
                Assert.Equal(orderId, fields["orderId"]);
                Assert.Matches("^[0-9A-F]{32}$", (string)fields["signMsg"]);
                Assert.Contains("action='" + Site.Url + "/Shop/Bill99Mock.gspx'", site.Page("/Shop/Bill99Send.gspx"));
                Assert.EndsWith("/Shop/Bill99Show.gspx?Result=ok", Pay(site));
                // Paying sets status 1 and fills completedtime.
                Assert.Equal(1, Convert.ToInt32(Site.Scalar("select status from orders where id=@id and completedtime is not null", ("id", orderId))));
                Assert.Contains("感谢您购买", site.Page("/Shop/Bill99Show.gspx?Result=ok"));
            }
        }

        [Fact]
        public void ReceiverChecksSignatureResultAmountAndRepeats()
        {
            using (Site site = new Site())
            {
                string company = NewCompany(site);
                string orderId = CreateOrder(site, company, "", (1001, 1));
                // Order matters: the three rejected notices come before the accepted one, because
                // any notice after the accepted one is refused as a repeat.
                Assert.Contains("Result=error", site.Page(Notice(orderId, "60000", key: "wrong")));
                Assert.Contains("Result=fail&ErrCode=30001", site.Page(Notice(orderId, "60000", "11")));
                // Read with Get, not Page, so the answer's text is read whatever its status.
                Assert.Contains("支付的订单金额和原来的订单金额不一致！", site.Get(Notice(orderId, "100")).Content.ReadAsStringAsync().Result);
                Assert.Contains("<result>1</result><redirecturl>" + Site.Url + "/Shop/Bill99Show.gspx?Result=ok</redirecturl>", site.Page(Notice(orderId, "60000")));
                Assert.Contains("该订单被重复处理！", site.Get(Notice(orderId, "60000")).Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void PaymentResultPageNamesTheErrorCode()
        {
            using (Site site = new Site())
            {
                Assert.Contains("银行不可用", site.Page("/Shop/Bill99Show.gspx?Result=fail&ErrCode=30001"));
                string error = site.Page("/Shop/Bill99Show.gspx?Result=error&ErrCode=99999");
                Assert.Contains("购买网上管家婆服务错误！", error);
                Assert.Contains("未知错误！", error);
            }
        }

        /// <summary>
        /// Sends the company admin's credentials with a fresh verification code. It answers the raw
        /// (status, value) pair, so tests can check the error texts.
        /// </summary>
        static (int, object) Repay(Site site, string recommender, string company, string password = "pw1")
        {
            return site.Call("/Shop/RepayRecommender.gspx", "Repay", ("data", Site.Data(("verifycode", site.VerificationCode()), ("recommendername", recommender),
                ("productid", 1), ("companyname", company), ("adminname", "boss"), ("adminpassword", password))));
        }

        [Fact]
        public void RepayGivesTheFirstPaidOrderARecommenderOnceWithinFiveDays()
        {
            using (Site site = new Site())
            using (Site member = new Site())
            using (Site agent = new Site())
            {
                string memberName = member.Register("recommender");
                string agentName = agent.Register("agent");
                Site.Execute("update user set isagent=1 where name=@n", ("n", agentName));
                string company = NewCompany(site);
                Assert.Equal((500, (object)"推荐人【没有这个人】不存在！"), Repay(site, "没有这个人", company));
                // Before any paid order the company cannot name a recommender. After Buy, the
                // first repay writes the member's id into that order.
                Assert.Equal((500, (object)"该公司还没有进行过购买，请在第一次购买后5天之内再提交！"), Repay(site, memberName, company));
                string orderId = Buy(site, company);
                Assert.Equal(200, Repay(site, memberName, company).Item1);
                Assert.Equal(Site.UserId(memberName), Convert.ToUInt64(Site.Scalar("select recommenderid from orders where id=@id", ("id", orderId))));
                // Repeating for the same member gives the "other recommender" text. Repeating for
                // an agent, below, gives the "same recommender" text instead.
                Assert.Equal((500, (object)"该公司已经回报了其他推荐人，不能重复回报！"), Repay(site, memberName, company));

                string agentCompany = NewCompany(site);
                Buy(site, agentCompany);
                Assert.Equal(200, Repay(site, agentName, agentCompany).Item1);
                Assert.Equal((500, (object)"该公司已经回报过该推荐人，请不要重复提交！"), Repay(site, agentName, agentCompany));

                string lateCompany = NewCompany(site);
                string lateOrder = Buy(site, lateCompany);
                // Moving completedtime back six days puts the order outside the five-day window.
                Site.Execute("update orders set completedtime=date_sub(now(), interval 6 day) where id=@id", ("id", lateOrder));
                Assert.Equal((500, (object)"要回报推荐人，必须在第一次购买后5天之内提交回报信息！不允许继续提交"), Repay(site, memberName, lateCompany));
            }
        }

        [Fact]
        public void MemberSeesTheirReferredSalesWithoutSmsAndInvoiceGoods()
        {
            using (Site site = new Site())
            using (Site member = new Site())
            {
                string memberName = member.Register("seller");
                string company = NewCompany(site);
                // Three lines are bought, but only goods 1001's 600 is expected in the member's
                // total.
                Buy(site, company, memberName, (1001, 1), (1002, 3), (101, 1));
                string page = member.Page("/Member/MemberRecommends.gspx");
                Assert.Contains("<td class=\"total\">600</td>", page);
                Assert.Contains("总计: 600", page);
                Assert.Contains(company, member.Page("/Member/MemberRecommends.gspx?companyname=" + Uri.EscapeDataString(company) + "&enddate=" + DateTime.Now.ToString("yyyy-MM-dd")));
                // An end date of today includes today's sale. An end date of yesterday, or a begin
                // date of tomorrow, excludes it.
                Assert.DoesNotContain(company, member.Page("/Member/MemberRecommends.gspx?enddate=" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));
                Assert.DoesNotContain(company, member.Page("/Member/MemberRecommends.gspx?begindate=" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
            }
        }

        [Fact]
        public void ShopPagesShowTheirPagePath()
        {
            using (Site site = new Site())
            {
                // "<dt>count</dt>" is how these pages render the count key of their path object.
                // SelectGoods only has to load, since Page throws on any status but 200.
                foreach (string page in new[] { "ServiceAgreement", "ServicesClause", "TaoBaoAgreement", "RecommendIntroduce" })
                    Assert.Contains("<dt>count</dt>", site.Page("/Shop/" + page + ".gspx"));
                site.Page("/Shop/SelectGoods.gspx");
            }
        }
    }
}

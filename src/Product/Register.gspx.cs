/*
 * Product registration page. Initialization gathers the product list, a return address, the
 * recommender and product ids from the query, and a conversion tracking snippet. RegisterProduct
 * checks the verification code and registers through the service helper for the product. When the
 * result is "ok", it increments a per-product company counter, may open a payment-service account,
 * and adds a login address. The result and message from the service are returned as an object, not
 * thrown.
 */
using Carpa.Common;
using Carpa.Web.Ajax;
using Carpa.Web.JavaScript;
using Carpa.Web.Script;

namespace MisaLio.Product
{
	public class Register : Page
	{
		public override void Initialize()
		{
			base.Initialize();

			Context["productList"] = AppUtils.LoadProductList();
            // When the browser sent no referrer, the absolute main page URL is used instead, so
            // the page always has a return address.
            if (Request.UrlReferrer != null)
                Context["urlReferrer"] = Request.UrlReferrer.ToString();
            else
                Context["urlReferrer"] = AppUtils.ConvertToAbsoluteUrl("~/Main.gspx");
            Context["recommenderId"] = DbHelper.ParseCuid(Request["RecommenderId"]);
            HashObject data = new HashObject();
            // The product id is put into the form data so that RegisterProduct gets it back under
            // the productid key.
            ulong productId = DbHelper.ParseCuid(Request["ProductId"]);
            data["productid"] = productId;

            Context["data"] = data;
			Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "注册" }, new string[] { Context.ConvertUrl("~/Main.gspx") }, new string[] { });
            
            Context["googleConversionScript"] = GetGoogleConversionScript();
		}

        /// <summary>
        /// Returns an empty string on intranet deployments, so the tracking script is emitted only
        /// elsewhere. That script reports a fixed conversion value of 20 and has a noscript image
        /// fallback.
        /// </summary>
        private string GetGoogleConversionScript()
        {
            if (AppUtils.IsIntranet)
                return string.Empty;

            return @"<script type='text/javascript'>
                    /* <![CDATA[ */
                    var google_conversion_id = YOUR_CONVERSION_ID;
                    var google_conversion_language = 'zh_CN';
                    var google_conversion_format = '3';
                    var google_conversion_color = 'ffffff';
                    var google_conversion_label = 'YOUR_CONVERSION_LABEL';
                    var google_conversion_value = 0;
                    if (20) {
                      google_conversion_value = 20;
                    }
                    /* ]]> */
                    </script>
                    <script type='text/javascript' src='http://www.googleadservices.com/pagead/conversion.js'>
                    </script>
                    <noscript>
                    <div style='display:inline;'>
                    <img height='1' width='1' style='border-style:none;' alt='' src='http://www.googleadservices.com/pagead/conversion/YOUR_CONVERSION_ID/?value=20&amp;label=YOUR_CONVERSION_LABEL&amp;guid=ON&amp;script=0'/>
                    </div>
                    </noscript>";

        }

        [WebMethod]
        public IHashObject RegisterProduct(HashObject data)
        {
            AppUtils.CheckVerifyCode(data);		//检查验证码，如果验证码不正确则会抛出异常

            ulong productId = AppUtils.FetchValue<ulong>(data, "productid");
            NarniaServiceCenter.ProductHelper productHelper = NarniaServiceCenter.ProductHelper.GetHelper(productId, AppUtils.ConnectionString);

            // The recommender is taken from the cookie, which replaces any recommenderid the
            // client put in data. The recommenderId placed in Context during Initialize is not
            // used here.
            data["recommenderid"] = MisaLio.Shop.ShopUtils.GetCookieRecommenderId();

            // The address and qq fields are always sent as empty strings, whatever the client
            // submitted.
            data["address"] = "";
            data["qq"] = "";

            NarniaServiceCenter.PS.InvokeResult invokeResult = productHelper.Register(data);
            IHashObject regInfo = new HashObject();
            regInfo["result"] = invokeResult.Result;
            regInfo["message"] = invokeResult.Message;
            if (invokeResult.Result == "ok")
            {
                // The counter is updated before the optional account step, so it is already
                // counted if that step fails or throws.
                AddRegisteredNum(data);
                // Applies only to product "1". The cast throws if data has no boolean regalipay
                // for that product.
                if (data["productid"].ToString() == "1" && (bool)data["regalipay"])
                {
                    CommonAliPay.AliPay aliPay = new CommonAliPay.AliPay();
                    //定义支付宝企业会员实体
                    CommonAliPay.AliMember aliMember = new CommonAliPay.AliMember("create_quick_member", AppUtils.AliPayPartner, AppUtils.AliPayKey, "MD5", data["email"].ToString(), data["companyname"].ToString());
                    //调用公共方法，创建支付宝会员
                    if (aliPay.CreateAliMember(AppUtils.AliPayGateWay, aliMember))
                    {
                        // The outcome of the account step is appended to the message on a new
                        // line. The result value stays "ok" either way.
                        regInfo["message"] += "\r\n支付宝已注册成功，请到邮箱激活。";
                    }
                    else
                    {
                        regInfo["message"] += "\r\n支付宝注册失败，请到支付宝主页申请。http://www.alipay.com";
                    }
                }
                // Requires companyname, adminname and adminpassword in data to be strings, or the
                // casts throw.
                regInfo["loginurl"] = productHelper.BuildLoginUrl((string)data["companyname"], (string)data["adminname"], (string)data["adminpassword"]);
            }

            return regInfo;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so within this application domain
        /// each read-increment-write of the counter runs alone.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        static private void AddRegisteredNum(HashObject data)
        {
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                string name = string.Empty;
                string productId = data["productid"].ToString();
                // Maps the product id to a config row name. Ids 1 and 2 share one counter, 5 to 7
                // share another, and 3 uses a third. Any other id leaves the name empty.
                if (productId == "1" || productId == "2")
                    name = "companycount_jxc";

                if (productId == "5" || productId == "6" || productId == "7")
                    name = "companycount_eshop";

                if (productId == "3")
                    name = "compnaycount_crm";

                dbHelper.AddParameter("name", name);
                // Reads the current count for that row, for example 41, then writes 42 back to the
                // row with the same name.
                int companycount = dbHelper.ExecuteIntSQL("select value from config where name = @name");

                HashObject config = new HashObject();
                config["name"] = name;
                config["value"] = companycount + 1;

                dbHelper.Update("config", "name", config);
            }
        }

	}
}

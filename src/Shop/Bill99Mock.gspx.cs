/*
 * Acts as the payment gateway's side of a payment, built from the posted order form. Initialize
 * builds the notification URL the gateway would call and stores it in page state. That URL carries
 * generated deal ids, a fixed deal time and fee, a success result and an MD5 signature. Pay then
 * requests that URL from the server, discards the response body and returns the result page
 * address marked ok. Initialize must run first, since Pay reads the URL it stored.
 */
using System;
using Carpa.Common;
using Carpa.Web.Ajax;
using Carpa.Web.Script;
using System.IO;

namespace MisaLio.Shop
{
	public class Bill99Mock : Page
	{
		public override void Initialize()
		{
			base.Initialize();

            // Kept in this[...] so that the later Pay web method can read it back.
            this["returnUrl"] = BuildReturnUrl();
        }

        [WebMethod]
        public string Pay()
        {
            string url = (string)this["returnUrl"];
            // The request goes to the address posted as bgUrl. An error status makes GetResponse
            // throw, so Pay fails instead of returning the ok page.
            System.Net.WebRequest req = System.Net.WebRequest.Create(url);

            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)req.GetResponse();

            Stream stream = response.GetResponseStream();

            StreamReader sreader = new StreamReader(stream);
            // The body is read only so the request completes. Its content is never checked.
            sreader.ReadToEnd();
            sreader.Close();

            response.Close();

            return AppUtils.ConvertToAbsoluteUrl("~/Shop/Bill99Show.gspx?Result=ok");
        }

        /// <summary>
        /// Each posted field used here except bgUrl is trimmed, so a missing form field makes Trim
        /// throw before any URL is built.
        /// </summary>
        private string BuildReturnUrl()
        {
            //商户帐号
            string merchantAcctId = Request.Form["merchantAcctId"].Trim();
            //网关版本。固定值
            string version = Request.Form["version"].Trim();
            //语言种类，1代表中文显示。固定值
            string language = Request.Form["language"].Trim();
            //签名类型,1代表MD5签名。固定值
            string signType = Request.Form["signType"].Trim();
            //支付方式。
            string payType = Request.Form["payType"].Trim();
            //银行代码。固定值
            string bankId = "CBK";
            //商户订单号
            string orderId = Request.Form["orderId"].Trim();
            //商户订单时间
            string orderTime = Request.Form["orderTime"].Trim();
            //订单金额
            string orderAmount = Request.Form["orderAmount"].Trim();

            //快钱交易号，商户每一笔交易都会在快钱生成一个交易号。
            string dealId = DbHelper.NewCuid().ToString();
            //银行交易号 ，快钱交易在银行支付时对应的交易号，如果不是通过银行卡支付，则为空
            string bankDealId = DbHelper.NewCuid().ToString();
            //快钱交易时间，快钱对交易进行处理的时间,格式：yyyyMMddHHmmss，如：20071117020101
            string dealTime = "20080101010101";
            //商户实际支付金额 以分为单位。比方10元，提交时金额应为1000。该金额代表商户快钱账户最终收到的金额。
            string payAmount = Request.Form["orderAmount"].Trim();
            //费用，快钱收取商户的手续费，单位为分。
            string fee = "2";

            //扩展字段1
            string ext1 = Request.Form["ext1"].Trim();
            //扩展字段2
            string ext2 = Request.Form["ext2"].Trim();

            //处理结果， 10支付成功，11 支付失败
            string payResult = "10";
            //错误代码 ，请参照《人民币网关接口文档》最后部分的详细解释。
            string errCode = "";

            //生成加密签名串
            string key = Bill99Utils.key;

            // The signature source joins the fields in a fixed order and ends with the key.
            // Changing the order or the set of fields changes signMsg.
            string src = "";
            src = Bill99Utils.appendParam(src, "merchantAcctId", merchantAcctId);
            src = Bill99Utils.appendParam(src, "version", version);
            src = Bill99Utils.appendParam(src, "language", language);
            src = Bill99Utils.appendParam(src, "signType", signType);
            src = Bill99Utils.appendParam(src, "payType", payType);
            src = Bill99Utils.appendParam(src, "bankId", bankId);
            src = Bill99Utils.appendParam(src, "orderId", orderId);
            src = Bill99Utils.appendParam(src, "orderTime", orderTime);
            src = Bill99Utils.appendParam(src, "orderAmount", orderAmount);
            src = Bill99Utils.appendParam(src, "dealId", dealId);
            src = Bill99Utils.appendParam(src, "bankDealId", bankDealId);
            src = Bill99Utils.appendParam(src, "dealTime", dealTime);
            src = Bill99Utils.appendParam(src, "payAmount", payAmount);
            src = Bill99Utils.appendParam(src, "fee", fee);
            src = Bill99Utils.appendParam(src, "ext1", ext1);
            src = Bill99Utils.appendParam(src, "ext2", ext2);
            src = Bill99Utils.appendParam(src, "payResult", payResult);
            src = Bill99Utils.appendParam(src, "errCode", errCode);
            src = Bill99Utils.appendParam(src, "key", key);

            // MD5 is taken over the UTF-8 encoding of the joined string. The key is part of the
            // hash but never appears in the URL.
            string signMsg = Bill99Utils.GetMD5(src, "utf-8");

            //生成到返回页的URL
            string backURL = "{0}?merchantAcctId={1}&version={2}&language={3}&signType={4}&payType={5}&bankId={6}&orderId={7}&orderTime={8}&orderAmount={9}&dealId={10}&bankDealId={11}&dealTime={12}&payAmount={13}&fee={14}&ext1={15}&ext2={16}&payResult={17}&errCode={18}&signMsg={19}";
            // The twenty placeholders take bgUrl first and then the nineteen values in order.
            // payAmount repeats orderAmount, so the reported paid amount always equals the order
            // amount.
            backURL = string.Format(backURL, Request.Form["bgUrl"], merchantAcctId, version, language, signType, payType, bankId, orderId, orderTime, orderAmount, dealId, bankDealId, dealTime, payAmount, fee, ext1, ext2, payResult, errCode, signMsg);

            return backURL;
        }
	}
}

/*
 * Builds and checks signed messages for an external payment gateway. BuildBill99SendInfo fills the
 * outgoing order fields and signs them; ParseBill99ReceiveInfo reads the gateway's callback
 * fields, recomputes the signature and, on a match with payResult "10", calls the supplied handler
 * before picking a result-page URL. Both sides use appendParam to join non-empty fields as
 * name=value pairs and GetMD5 to hash that string with the key pair added last. The order of each
 * appendParam chain is part of the signature, so reordering or renaming a call changes the hash.
 */
using System;
using System.Text;
using System.Configuration;
using Carpa.Web.Script;
using System.Web;
using System.Security.Cryptography;

namespace MisaLio.Shop
{
    public class Bill99Utils
    {
        /// <summary>
        /// Read from AppSettings once, when the class is first used, and appended as the final key
        /// pair of both the outgoing and the incoming signature string.
        /// </summary>
        public static readonly string key = ConfigurationManager.AppSettings["Bill99Key"];
        /// <summary>
        /// Returns every field the payment form sends plus signMsg, the upper-case hex MD5 of the
        /// joined pairs.
        /// </summary>
        public static IHashObject BuildBill99SendInfo(
            string orderId,
            DateTime orderTime,
            decimal orderAmount,
            string payerName,
            int productNum)
        {
            IHashObject data = 
                new HashObject();
            data["merchantAcctId"] = "YOUR_MERCHANT_ACCOUNT_ID";
            data["inputCharset"] = "1"; // 1 UTF-8
            data["bgUrl"] = AppUtils.ConvertToAbsoluteUrl("~/Shop/Bill99Receive.gspx");
            data["version"] = "v2.0";		            // 网关版本，固定值：v2.0
            data["language"] = "1";	                // 语言种类，固定值：1
            data["signType"] = "1";		            // 签名类型,固定值：1
            data["payerName"] = payerName;
            data["payerContactType"] = "1";	        // 支付人联系方式类型，固定值：1
            data["payerContact"] = "";
            data["orderId"] = orderId;
            // Amounts go out in cents: 12.34 times 100 is 1234, and Convert.ToInt32 rounds half to
            // even, so 12.345 also gives 1234. With TestBill99Pay on, the amount is "1" whatever
            // the order total.
            if (TestBill99Pay)
                data["orderAmount"] = "1";
            else
                // 订单金额是以分为单位，必须是整型数字
                data["orderAmount"] = Convert.ToInt32(orderAmount * 100).ToString();

            // Uses orderTime exactly as passed, with no conversion between local time and UTC.
            data["orderTime"] = orderTime.ToString("yyyyMMddHHmmss");// 订单提交时间，格式：yyyyMMddHHmmss，如：20071117020101
            // 商品名称
            data["productName"] = "管家婆SaaS";
            data["productNum"] = productNum.ToString();
            data["productId"] = "";
            data["productDesc"] = "管家婆SaaS";
            data["ext1"] = "";
            data["ext2"] = "";
            data["payType"] = "00";	                // 支付方式
            data["redoFlag"] = "1";		            // 同一订单禁止重复提交标志，固定值：1

            // Empty fields such as pid, payerContact, productId, ext1 and ext2 are skipped by
            // appendParam, so they are left out of the signed string.
            data["pid"] = "";

            // Signed string built in this fixed order, e.g.
            // "inputCharset=1&bgUrl=...&version=v2.0&..."; the casts require every value to be a
            // string.
            string s = "";
            s = appendParam(s, "inputCharset", (string)data["inputCharset"]);
            s = appendParam(s, "bgUrl", (string)data["bgUrl"]);
            s = appendParam(s, "version", (string)data["version"]);
            s = appendParam(s, "language", (string)data["language"]);
            s = appendParam(s, "signType", (string)data["signType"]);
            s = appendParam(s, "merchantAcctId", (string)data["merchantAcctId"]);
            s = appendParam(s, "payerName", (string)data["payerName"]);
            s = appendParam(s, "payerContactType", (string)data["payerContactType"]);
            s = appendParam(s, "payerContact", (string)data["payerContact"]);
            s = appendParam(s, "orderId", (string)data["orderId"]);
            s = appendParam(s, "orderAmount", (string)data["orderAmount"]);
            s = appendParam(s, "orderTime", (string)data["orderTime"]);
            s = appendParam(s, "productName", (string)data["productName"]);
            s = appendParam(s, "productNum", (string)data["productNum"]);
            s = appendParam(s, "productId", (string)data["productId"]);
            s = appendParam(s, "productDesc", (string)data["productDesc"]);
            s = appendParam(s, "ext1", (string)data["ext1"]);
            s = appendParam(s, "ext2", (string)data["ext2"]);
            s = appendParam(s, "payType", (string)data["payType"]);
            s = appendParam(s, "redoFlag", (string)data["redoFlag"]);
            s = appendParam(s, "pid", (string)data["pid"]);
            // The key is the last pair; GetMD5 yields lower-case hex and ToUpper turns it into the
            // upper-case form sent as signMsg.
            s = appendParam(s, "key", key);

            data["signMsg"] = GetMD5(s, "utf-8").ToUpper();
            return data;
        }
        /// <summary>
        /// Called only for a callback whose signature matches and whose payResult is "10", with the
        /// order amount and paid amount as raw request strings.
        /// </summary>
        public delegate void Bill99ReceiveHandler(string orderId, string orderAmount,string payAmount);
        public static IHashObject ParseBill99ReceiveInfo(
            HttpRequest Request,Bill99ReceiveHandler	receiveHandler)
        {

            // Every field is read with Trim, so an absent parameter makes Trim throw
            // NullReferenceException; the callback must carry each of these fields, even if empty.
            string merchantAcctId = Request["merchantAcctId"].Trim();
            string version = Request["version"].Trim();			// 網關版本，固定值：v2.0
            string language = Request["language"].Trim();			// 語言種類，固定值：1
            string signType = Request["signType"].Trim();			// 簽名類型,固定值：1
            string payType = Request["payType"].Trim();				// 支付方式
            string bankId = Request["bankId"].Trim();					// 銀行代碼，01000000
            string orderId = Request["orderId"].Trim();				// 商戶訂單號
            string orderTime = Request["orderTime"].Trim();			// 商戶訂單提交時間，格式：yyyyMMddHHmmss，如：20080101010101
            string orderAmount = Request["orderAmount"].Trim();		// 商戶訂單金額
            string dealId = Request["dealId"].Trim();					// 快錢交易號
            string bankDealId = Request["bankDealId"].Trim();			// 銀行交易號
            string dealTime = Request["dealTime"].Trim();				// 快錢交易時間，格式：yyyyMMddHHmmss，如：20080101010101
            string payAmount = Request["payAmount"].Trim();			// 商戶實際支付金額
            string fee = Request["fee"].Trim();							// 交易手續費
            string ext1 = Request["ext1"].Trim();						// 扩展字段1
            string ext2 = Request["ext2"].Trim();						// 扩展字段2
            string payResult = Request["payResult"].Trim();			// 支付結果，10：支付成功；11：支付失敗；00：訂單申請成功；01：訂單申請失敗
            string errCode = Request["errCode"].Trim();				// 錯誤代碼
            string signMsg = Request["signMsg"].Trim();				// 簽名字符串

            // Recomputes the signature over the callback fields in this order, skipping empty ones
            // and ending with the local key, so it only matches a sender using the same key.
            string merchantSignMsgVal = "";
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "merchantAcctId", merchantAcctId);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "version", version);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "language", language);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "signType", signType);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "payType", payType);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "bankId", bankId);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "orderId", orderId);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "orderTime", orderTime);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "orderAmount", orderAmount);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "dealId", dealId);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "bankDealId", bankDealId);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "dealTime", dealTime);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "payAmount", payAmount);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "fee", fee);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "ext1", ext1);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "ext2", ext2);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "payResult", payResult);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "errCode", errCode);
            merchantSignMsgVal = appendParam(merchantSignMsgVal, "key", key);
            string merchantSignMsg = GetMD5(merchantSignMsgVal, "utf-8");
            IHashObject ret = new HashObject();
            // Both sides are upper-cased, so the comparison ignores hex letter case.
            if (signMsg.ToUpper() == merchantSignMsg.ToUpper())
            {
                // Any payResult other than "10" still verifies but leads to the fail URL carrying
                // errCode and payResult, and the handler is not called.
                if (payResult == "10")
                {
                    receiveHandler(orderId, orderAmount, payAmount);
                    ret["ok"] = 1;
                    ret["url"] = AppUtils.ConvertToAbsoluteUrl("~/Shop/Bill99Show.gspx?Result=ok");
                }
                else
                {
                    ret["ok"] = 1;
                    ret["url"] = AppUtils.ConvertToAbsoluteUrl( "~/Shop/Bill99Show.gspx?Result=fail&ErrCode=" + errCode + "&PayResult=" + payResult);
                }
            }
            else
            {
                // On a signature mismatch the handler is never called; ok is 1 in all three
                // branches, so only url tells the outcomes apart.
                ret["ok"] = 1;
                ret["url"] = AppUtils.ConvertToAbsoluteUrl( "~/Shop/Bill99Show.gspx?Result=error&ErrCode=" + errCode + "&PayResult=" + payResult);
            }
            return ret;
        }
        /// <summary>
        /// Skips empty values and puts "&amp;" in front only when the string already has content:
        /// ("", "a", "1") gives "a=1", then ("a=1", "b", "") stays "a=1", then ("a=1", "c", "2")
        /// gives "a=1&amp;c=2". Values are not URL-encoded.
        /// </summary>
        public static string appendParam(string returnStr, string paramId, string paramValue)
        {
            if (returnStr != "")
            {
                if (paramValue != "")
                {
                    returnStr += "&" + paramId + "=" + paramValue;
                }
            }
            else
            {
                if (paramValue != "")
                {
                    returnStr = paramId + "=" + paramValue;
                }
            }

            return returnStr;
        }
		/// <summary>
		/// Encodes dataStr with the named encoding, hashes it and returns 32 lower-case hex
		/// characters; PadLeft keeps the leading zero, so byte 0x0A becomes "0a".
		/// </summary>
		public static string GetMD5(string dataStr,string codeType)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] t = md5.ComputeHash(System.Text.Encoding.GetEncoding(codeType).GetBytes(dataStr));
			StringBuilder sb = new StringBuilder(32);
			for(int i = 0; i < t.Length; i++)
			{
                sb.Append(t[i].ToString("x").PadLeft(2, '0'));
			}
			return sb.ToString();
		}

        /// <summary>
        /// Read from AppSettings on every access; a missing setting converts to false and text
        /// other than true or false throws FormatException.
        /// </summary>
        public static bool TestBill99Pay
        {
            get
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings["TestBill99Pay"]);
            }
        }
    }
}

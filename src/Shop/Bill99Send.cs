/*
 * Writes one bare HTML form as the whole response and then ends it. The form, kqPay, posts to the
 * absolute URL of ~/Shop/Bill99Mock.gspx with target _top, so a submit replaces the whole window
 * rather than a frame. Every hidden input is sent without a value; no server code here fills any
 * of them.
 */
using System.Text;
using Carpa.Web.Script;

namespace MisaLio.Shop
{
	/// <summary>
	/// Bill99Send 的摘要说明
	/// </summary>
	public class Bill99Send : BinaryContent
	{
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

            // Content type and UTF-8 encoding are set before anything is written.
            Response.ContentType = "text/html";
            Response.ContentEncoding = Encoding.UTF8;

            string actionUrl = AppUtils.ConvertToAbsoluteUrl("~/Shop/Bill99Mock.gspx");
            string formHtml = "<form id='kqPay' method='post' target='_top' action='{0}'>\n" +
                              "                      <input type='hidden' name='inputCharset' />\n" +
                              "                      <input type='hidden' name='bgUrl'  />\n" +
                              "                      <input type='hidden' name='version'  />\n" +
                              "                      <input type='hidden' name='language' />\n" +
                              "                      <input type='hidden' name='signType' />\n" +
                              "                      <input type='hidden' name='signMsg'  />\n" +
                              "                      <input type='hidden' name='merchantAcctId' />\n" +
                              "                      <input type='hidden' name='payerName' />\n" +
                              "                      <input type='hidden' name='payerContactType' />\n" +
                              "                      <input type='hidden' name='payerContact' />\n" +
                              "                      <input type='hidden' name='orderId' />\n" +
                              "                      <input type='hidden' name='orderAmount' />\n" +
                              "                      <input type='hidden' name='orderTime' />\n" +
                              "                      <input type='hidden' name='productName' />\n" +
                              "                      <input type='hidden' name='productNum' />\n" +
                              "                      <input type='hidden' name='productId' />\n" +
                              "                      <input type='hidden' name='productDesc' />\n" +
                              "                      <input type='hidden' name='ext1' />\n" +
                              "                      <input type='hidden' name='ext2' />\n" +
                              "                      <input type='hidden' name='payType' />\n" +
                              "                      <input type='hidden' name='redoFlag' />\n" +
                              "                      <input type='hidden' name='pid' />\n" +
                              "                    </form>";
            // The template's only braces are the {0} placeholder, so string.Format inserts just
            // the action URL; a literal brace added to the template would have to be doubled.
            formHtml = string.Format(formHtml, actionUrl);

            Response.Write(formHtml);
            // End stops any further output after the form.
            End();
        }
    }
}

/*
 * Answers a payment notification. ShopUtils parses the request, and its ok and url results are
 * written as a UTF-8 text/html body of result and redirecturl tags before End is called.
 */
namespace MisaLio.Shop
{
    using System.Text;
    using Carpa.Web.Ajax;
    using Carpa.Web.Script;

    public class Bill99Receive : BinaryContent
    {
        public override void Initialize()
        {
            base.Initialize();

            IHashObject parseResult = ShopUtils.ParseBill99ReceiveInfo(Request);
            Response.ContentType = "text/html";
            Response.ContentEncoding = Encoding.UTF8;
            string content = string.Format("<result>{0}</result><redirecturl>{1}</redirecturl>", parseResult["ok"], parseResult["url"]);
            Response.Write(content);
            End();
        }
    }
}

/*
 * Shows the result of a Bill99 payment. The Result request value picks the message. For "fail" and
 * "error", ErrCode is turned into readable text by Bill99Errors.
 */
using Carpa.Web;
using Carpa.Web.Script;

namespace MisaLio.Shop
{
    public class Bill99Show : Page
    {
        public override void Initialize()
        {
            base.Initialize();

            string msg = string.Empty;
            string errMsg = string.Empty;

            string errCode = Request["ErrCode"];
            string result = Request["Result"];
            // Any Result value other than ok, fail or error leaves both messages empty.
            if (result == "ok")
            {
                msg = "感谢您购买网上管家婆在线服务，祝您和您的企业不断成长和进步！";
            }
            else if (result == "fail")
            {
                msg = "购买网上管家婆服务失败！";
                errMsg = Bill99Errors.GetErrorMessage(errCode);
            }
            else if (result == "error")
            {
                msg = "购买网上管家婆服务错误！";
                errMsg = Bill99Errors.GetErrorMessage(errCode);
            }

            Context["msg"] = msg;
            Context["errMsg"] = errMsg;

            Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "购买服务" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }
    }
}

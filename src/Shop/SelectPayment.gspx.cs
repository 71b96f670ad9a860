/*
 * Lets a buyer choose how to pay for the order kept in the session under "__CreatedOrder".
 * Initialize exposes that order to the page. Each web method reloads it from the session and fails
 * with an expired-order message when it is gone. It then either returns the PrepareBill99SendInfo
 * payload or writes the chosen payment type into the order's type column.
 */
using Carpa.Web.Ajax;
using System.Web;
using Carpa.Web.Script;
using Carpa.Dialog;

namespace MisaLio.Shop
{
    public class SelectPayment : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            this.Context["order"] = this.GetCreatedOrder();
            this.Context["pagePath"] = AppUtils.CreatePathObject(new string[] { "首页", "购买服务" }, new string[] { Context.ConvertUrl("~/Main.gspx") });
        }

        [WebMethod]
        public IHashObject PrepareBill99SendInfo()
        {
            var order = GetCreatedOrder();
            // The message says the order was not found or has expired and the purchase must be
            // restarted.
            AppUtils.AssertNotNull(order, "没有找到指定的订单，订单已经过期！请重新进行购买流程！");
            return ShopUtils.PrepareBill99SendInfo(order);
        }

        [WebMethod]
        public void UpdateOrderPaymentType(int paymentType)
        {
            var order = this.GetCreatedOrder();
            AppUtils.AssertNotNull(order, "没有找到指定的订单，订单已经过期！请重新进行购买流程！");
            using (var dbHelper = AppUtils.CreateDbHelper())
            {
                dbHelper.AddParameter("@orderid", order["id"]);
                dbHelper.AddParameter("@paymenttype", paymentType);
                dbHelper.ExecuteNonQuerySQL("update orders set type=@paymenttype where id=@orderid");
            }
        }


        IHashObject GetCreatedOrder()
        {
            // The cast throws if the session holds a value under this key that is not an
            // IHashObject.
            return (IHashObject)AppUtils.CurrentSession["__CreatedOrder"];
        }
    }
}

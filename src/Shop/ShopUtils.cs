/*
 * Handles shop orders from creation to payment completion. CreateOrder fills prices and totals
 * from the goods table and company info, has the product's ProductHelper check the charge, removes
 * stale unpaid orders and saves the order with its items in one transaction. On the payment
 * callback, ParseBill99ReceiveInfo passes Bill99ReceiveHandler to Bill99Utils; the handler reloads
 * the order, requires status 0 and matching amounts, then CompleteOrder charges through
 * ProductHelper and sets status 1, or records the error text. Unpaid type-1 orders older than 30
 * minutes are deleted whenever an order is created or payment info is prepared.
 */
using System;
using System.Collections.Generic;
using Carpa.Web.Script;
using System.Web;
using NarniaServiceCenter;
using System.Collections;

namespace MisaLio.Shop
{
  public static class ShopUtils
  {
    public static IHashObject PrepareBill99SendInfo(IHashObject order)
    {
      // Removes unpaid type-1 orders older than 30 minutes before building the payment request.
      ClearExpiredOrder();
      return BuildBill99SendInfo(order);
    }

    public static void CreateOrder(HashObject data, IHashObject companyInfo)
    {
      IHashObject order = FulfillOrder(data, companyInfo);
      
      ulong productId = DbHelper.ParseCuid(data["productid"]);
      ProductHelper ph = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);
      // The check runs before anything is saved, so an order that fails it leaves no rows behind.
      ph.ChargeCheck(order);  //throw exception if check failed!

      ClearExpiredOrder();
      SaveOrder(order);
    }

    public static IHashObjectList LoadGoodsList(ulong productId, int type)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("@productid", productId);
        dbHelper.AddParameter("type", type);
        IHashObjectList list = dbHelper.Select(
          @"select g.id,g.name,g.price,g.remark,g.realqty,g.goodstype,
                             g.productid,p.name as productname, g.custom 
                     from goods g
                     left join product p on g.productid=p.id
                     where g.productid=@productid && companytype=@type");
        foreach (IHashObject row in list)
        {
          // Convert.ToInt32 rounds halves to the even neighbour, so a price of 8.5 shows as 8 and
          // 9.5 shows as 10.
          row["price"] = Convert.ToInt32(row["price"]);
        }
        return list;
      }
    }

    public static IHashObject LoadGoods(ulong goodsId)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("id", goodsId);
        return dbHelper.SelectSingleRow(
          @"select g.id,g.name,g.price,g.remark,g.realqty,g.goodstype,
                             g.productid,p.name as productname,g.custom
                     from goods g
                     left join product p on g.productid=p.id 
                     where g.id=@id ");
      }
    }

    public static IHashObject GetFirstOrderInfo(ulong companyId)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("@companyid", companyId);
        // Finds the company's earliest completed type-1 order by completedtime; it returns null
        // when the company has none.
        return dbHelper.SelectFirstRow(
          @"select o.id as orderid, o.createtime, o.completedtime, o.total, o.recommenderid, i.companyid 
                      from orders o 
                      join orderitems i on o.id=i.orderid 
                      where o.type=1 and o.status=1 and i.companyid=@companyid 
                      order by o.completedtime
                      limit 1");
      }
    }

    public static IHashObject ParseBill99ReceiveInfo(HttpRequest Request)
    {
      return Bill99Utils.ParseBill99ReceiveInfo(Request, Bill99ReceiveHandler);
    }
    
    /// <summary>
    /// Synchronized on a static method locks the type, so callbacks in one process run one at a
    /// time and the status-0 check cannot interleave with another completion.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public static void Bill99ReceiveHandler(string orderId, string orderAmount, string payAmount)
    {
      IHashObject order = ReadOrder(DbHelper.ParseCuid(orderId));
      if (order == null)
        throw new Exception("没有找到指定的订单，订单已经过期！请重新进行购买流程！");
      if (Convert.ToInt32(order["status"]) != 0)
        throw new Exception("该订单被重复处理！");
      if (!Bill99Utils.TestBill99Pay)
      {
        // The total is compared in cents as text: 12.34 becomes "1234". Convert.ToInt32 rounds
        // halves to even, so 12.345 gives "1234". TestBill99Pay skips both comparisons.
        string totalReceive = Convert.ToInt32(
          Convert.ToDecimal(order["total"]) * 100
          ).ToString();
        if (totalReceive != orderAmount)
          throw new Exception("支付的订单金额和原来的订单金额不一致！");
        if (totalReceive != payAmount)
          throw new Exception("支付金额和订单金额不一致！");
      }
      CompleteOrder(order);
    }

    static void CompleteOrder(IHashObject order)
    {
      // Computed outside the try, so a failure here is thrown without writing an error into the
      // order.
      int fixedOp = GetFixedRecommenderOp(order);
      ulong id = DbHelper.ParseCuid(order["id"]);
      try
      {
        ulong productId = DbHelper.ParseCuid(order["productid"]);
        ProductHelper ph = ProductHelper.GetHelper(productId, AppUtils.ConnectionString);
        ph.Charge(order, fixedOp);
        WriteOrderCompleted(id);
      }
      catch (Exception e)
      {
        // The error text is saved before rethrowing; this also happens when Charge succeeded but
        // WriteOrderCompleted failed.
        WriteOrderError(id, e.Message);
        throw e;
      }
    }

    static void ClearExpiredOrder()
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("@expiretime", DateTime.Now.AddMinutes(-30));
        IHashObjectList dt = dbHelper.Select("select id from orders where type=1 and status=0 and createtime<@expiretime");
        foreach (IHashObject row in dt)
        {
          // Each expired order is deleted in its own transaction on the shared helper; the first
          // failure rolls back that order only and stops the loop.
          dbHelper.BeginTransaction();
          try
          {
            ulong id = (ulong)row["id"];
            dbHelper.Delete("orders", "id", id);
            dbHelper.Delete("orderitems", "orderid", id);
            dbHelper.CommitTransaction();
          }
          catch
          {
            dbHelper.RollbackTransaction();
            throw;
          }
        }
      }
    }

    static IHashObject FulfillOrder(IHashObject order, IHashObject companyInfo)
    {
      // Mutates and returns the same hash. A recommendername is looked up only when recommenderid
      // is 0, and an unknown name throws. The key is then always removed.
      ulong orderId = DbHelper.ParseCuid(order["id"]);
      IList items = (IList)order["items"];
      order["createtime"] = DateTime.Now;
      order["status"] = 0;
      ulong recommenderId = DbHelper.ParseCuid(order["recommenderid"]);
      if (recommenderId == 0)
      {
        if (order.ContainsKey("recommendername"))
        {
          string recommenderName = (string)order["recommendername"];
          if (!string.IsNullOrEmpty(recommenderName))
          {
            recommenderId = AppUtils.GetUserId(recommenderName);
            if (recommenderId == 0)
              throw new Exception(string.Format("推荐人【{0}】不存在！", recommenderName));
            order["recommenderid"] = recommenderId;
          }
        }
      }
      order.Remove("recommendername");
      ArrayList resultItems = new ArrayList();
      decimal orderTotal = 0;
      foreach (IDictionary<string, object> row in items)
      {
        ulong goodsId = 0;
        if (row.ContainsKey("goodsid"))
          goodsId = DbHelper.ParseCuid(row["goodsid"]);
        // Items without a goodsid, or with goodsid 0, are dropped from the order.
        if (goodsId != 0)
        {
          row["id"] = DbHelper.NewCuid();
          row["orderid"] = orderId;
          IHashObject goods = LoadGoods(goodsId);
          if (goods == null)
            throw new Exception("指定的商品不存在！");
          // The price always comes from the goods table, not from the submitted row: qty 3 at a
          // price of 20 gives a row total of 60, added to orderTotal.
          decimal price = Convert.ToDecimal(goods["price"]);
          row["price"] = price;
          row["total"] = AppUtils.FetchValue<decimal>(row, "qty") * price;
          orderTotal += (decimal)row["total"];
          row["companyid"] = companyInfo["companyid"];
          row["companyname"] = companyInfo["companyname"];
          row["profileid"] = companyInfo["profileid"];
          row["companytype"] = companyInfo["type"];
          row["giftqty"] = 0;
          resultItems.Add(row);
        }
      }
      order["items"] = resultItems;
      order["total"] = orderTotal;
      return order;
    }

    static void SaveOrder(IHashObject order)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.BeginTransaction();
        try
        {
          SaveOrder(dbHelper, order);
          dbHelper.CommitTransaction();
        }
        catch (Exception e)
        {
          dbHelper.RollbackTransaction();
          // A duplicate-key error from the database is turned into a message asking the user to
          // refresh; other errors are rethrown after the rollback.
          if (e.Message.Contains("Duplicate entry"))
            throw new Exception("不能重复提交同一订单，请刷新本页，重新填写订单！");
          throw;
        }
      }
    }

    /// <summary>
    /// Columns written for the orders row when an order is saved.
    /// </summary>
    static string[] ordersFields = new string[]
    {
      "id", 
      "type", 
      "productid", 
      "createtime", 
      "total", 
      "status", 
      "completedtime", 
      "recommenderid", 
      "postinvoice", 
      "invoicetitle", 
      "postaddress", 
      "postcode", 
      "postreceiver", 
      "phone",
      "statustext",
      "contactor",
      "contactorphone"
    };
    /// <summary>
    /// Columns written for each orderitems row.
    /// </summary>
    static string[] orderitemsFields = new string[]
    {
      "id", 
      "orderid", 
      "goodsid", 
      "qty", 
      "price", 
      "total", 
      "companyid", 
      "companyname", 
      "profileid", 
      "etypeid", 
      "etypename", 
      "realqty", 
      "companytype"
    };

    static void SaveOrder(DbHelper dbHelper, IHashObject order)
    {
      IList items = (IList)order["items"];
      dbHelper.Insert("orders", ordersFields, order);
      foreach (IDictionary<string, object> row in items)
      {
        dbHelper.Insert("orderitems", orderitemsFields, row);
      }
    }

    static void WriteOrderCompleted(ulong orderId)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        IHashObject newOrder = new HashObject();
        newOrder["id"] = orderId;
        newOrder["status"] = 1;
        newOrder["completedtime"] = DateTime.Now;
        dbHelper.Update("orders", "id", newOrder);
      }
    }

    static void WriteOrderError(ulong orderId, string errorText)
    {
      // Error text is cut to its first 200 characters before it is stored.
      if (errorText.Length > 200)
        errorText = errorText.Substring(0, 200);
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        IHashObject newOrder = new HashObject();
        newOrder["id"] = orderId;
        newOrder["statusText"] = errorText;
        dbHelper.Update("orders", "id", newOrder);
      }
    }

    static IHashObject ReadOrder(ulong orderId)
    {
      using (DbHelper dbHelper = AppUtils.CreateDbHelper())
      {
        dbHelper.AddParameter("orderid", orderId);
        IHashObject order = dbHelper.SelectSingleRow("select * from orders where id=@orderid");
        if (order == null) return null;
        // The parameter is added again before the second query. The inner join leaves out items
        // whose goods row no longer exists.
        dbHelper.AddParameter("orderid", orderId);
        order["items"] = dbHelper.Select(
          @"select i.*,g.name as goodsname,g.goodstype,g.productid from orderitems i 
                                 join goods g on i.goodsid=g.id 
                                 where orderid=@orderid");
        return order;
      }
    }

    static IHashObject BuildBill99SendInfo(IHashObject order)
    {
      string orderId = order["id"].ToString();
      DateTime orderTime = (DateTime)order["createtime"];
      // The company name comes from the first item, so items must not be empty; companyQty is the
      // number of items.
      string companyName = (string)((IDictionary<string, object>)((IList)order["items"])[0])["companyname"];
      decimal orderPrice = Convert.ToDecimal(order["total"]);
      int companyQty = ((IList)order["items"]).Count;

      return Bill99Utils.BuildBill99SendInfo(orderId, orderTime, orderPrice, companyName, companyQty);
    }
    
    /// <summary>
    /// Returns -1 when there is no recommender, when the recommender is not an agent, or when the
    /// company's first completed order is over two years old. Returns 1 when the company has no
    /// completed order yet; the current order still has status 0 and is not counted. Returns 0 when
    /// the first completed order is under two years old, for example one completed 18 months ago.
    /// </summary>
    static int GetFixedRecommenderOp(IHashObject order)
    {
      ulong recommenderId = DbHelper.ParseCuid(order["recommenderid"]);
      if (recommenderId == 0)
        return -1;
      if (!AppUtils.IsAgentUser(recommenderId))
        return -1;
      ulong companyId = GetOrderCompanyId(order);
      IHashObject firstOrder = GetFirstOrderInfo(companyId);
      if (firstOrder == null)
        return 1;
      bool twoYearNotExpired = ((DateTime)firstOrder["completedtime"]).AddYears(2) > DateTime.Now;
      if (twoYearNotExpired)
        return 0;
      return -1;
    }

    static ulong GetOrderCompanyId(IHashObject order)
    {
      IList items = (IList)order["items"];
      IDictionary<string, object> firstItem = (IDictionary<string, object>)items[0];
      return DbHelper.ParseCuid(firstItem["companyid"]);
    }
    
    public static ulong GetFixedRecommenderId(IHashObject companyInfo)
    {
      return (ulong)companyInfo["recommenderid"];
    }
    
    public static ulong GetCookieRecommenderId()
    {
      HttpCookie cookie = HttpContext.Current.Request.Cookies["MisaLioRecommender"];
      if (cookie == null)
        return 0;
      // The Id subkey of the MisaLioRecommender cookie is URL-decoded before it is parsed.
      string idText = HttpUtility.UrlDecode(cookie["Id"]);
      return DbHelper.ParseCuid(idText);
    }
    
    public static ulong GetRecommenderId(IHashObject companyInfo)
    {
      // The company's fixed recommender wins; only when it is 0 is the cookie consulted, and a
      // missing cookie also yields 0.
      ulong result = GetFixedRecommenderId(companyInfo);
      if (result != 0)
        return result;
      return GetCookieRecommenderId();
    }
  }
}

/*
 * Five product kinds numbered 1 to 5, so no member has the value 0.
 */
namespace MisaLio.Other
{
    /// <summary>
    /// 首页产品，值与视频页面使用的产品id一致
    /// </summary>
    public enum HomeProductName
    {
        Jxc = 1,
        JxcG5 = 2,
        Crm = 3,
        CrmE5 = 4,
        EShop = 5
    }
}

/*
 * Translates error codes returned by a payment gateway into messages for users. The constructor
 * fills a dictionary once with every known five-digit code. A single static instance, created when
 * the class is first used, serves all lookups through GetErrorMessage. Codes that are not in the
 * table get a generic message.
 */
using System.Web;
using System.Collections.Generic;

namespace MisaLio.Shop
{
    /// <summary>
    /// 错误码对应的错误信息
    /// </summary>
    public class Bill99Errors
    {
        /// <summary>
        /// Keyed by the code as a string, so "10001" matches but " 10001" with a space does not.
        /// </summary>
        IDictionary<string, string> errors;
        /// <summary>
        /// 构造函数
        /// </summary>
        public Bill99Errors()
        {
            // Each code may appear only once, because Dictionary.Add throws on a duplicate key and
            // the static instance would then fail to build.
            errors = new Dictionary<string, string>();

            // The leading digit groups the codes; 1xxxx are malformed request fields such as
            // encoding, return addresses, order number, amount or signature type.
            errors.Add("00000", "未知错误");
            errors.Add("10001", "不支持的字符编码格式,系统支持的字符编码格式为1.UTF-8,2.GBK,3.GB2312");
            errors.Add("10002", "不支持的返回类型,系统支持的返回类型为1.页面返回,2.后台返回,3.同时支持页面和后台返回");
            errors.Add("10003", "页面返回地址和后台返回地址不能同时为空,请使用符合URL 规则的http 或者https 地址");
            errors.Add("10004", "页面返回地址和后台返回地址不能同时为空,请使用符合URL 规则的http 或者https 地址");
            errors.Add("10005", "不支持的网关接口版本号,目前系统支持的版本号为v2.0");
            errors.Add("10006", "商户号不存在");
            errors.Add("10007", "付款方用户名不正确");
            errors.Add("10008", "不支持的付款方联系方式,系统支持的联系方式为1.电子邮件,2.电话.当联系内容不为空时联系方式不能为空. ");
            errors.Add("10009", "付款方的联系内容不正确,请输入合法的联系地址");
            errors.Add("10010", "订单号不正确,系统只支持以字母,数字组合的订单号,最大长度不能超过30");
            errors.Add("10011", "订单金额不正确,请输入以分为单位的金额");
            errors.Add("10012", "订单提交时间不正确,请输入以yyyyMMddhhmmss 格式的时间字符串");
            errors.Add("10013", "商品名称不正确");
            errors.Add("10014", "商品数量不正确");
            errors.Add("10015", "商品ID 不正确");
            errors.Add("10016", "商品的描述不正确");
            errors.Add("10017", "扩展参数一不正确");
            errors.Add("10018", "扩展参数二不正确");
            errors.Add("10019", "指定的支付方式不正确");
            errors.Add("10020", "指定的支付服务代码不正确");
            errors.Add("10021", "指定的银行ID 不正确");
            errors.Add("10022", "不支持的语言类型,系统支持的语言为1.中文,2.英文");
            errors.Add("10023", "不支持的签名类型,系统支持的签名类型为1.MD5");
            errors.Add("10024", "商户未开通人民币网关");
            errors.Add("10025", "商户未开通国际卡人民币网关");
            errors.Add("10026", "商户未开通电话支付人民币网关");
            errors.Add("10027", "不正确的pid 值");
            errors.Add("10028", "不正确的国际卡支付参数,组合支付方式和支付方式必须为国际卡对应的参数");
            errors.Add("10029", "不正确的神州行支付参数,组合支付方式和支付方式必须为神州行支付对应的参数");
            errors.Add("10030", "不正确的代理商帐户代码");
            errors.Add("10031", "商户未开通代理网关");
            errors.Add("10032", "原始交易不存在");
            errors.Add("10033", "订单金额不正确,请输入以元为单位的金额,最多允许两位小数");
            errors.Add("10034", "手续费金额不正确,请输入以元为单位的金额,最多允许两位小数");
            errors.Add("10035", "手续费总额大于或等于订单金额");
            errors.Add("10036", "同一订单号禁止重复提交标志不正确");
            errors.Add("10037", "对不起，该订单不允许重复提交，请重新下订单提交！");
            // 2xxxx cover the signature check and the limits or state of the merchant or payer
            // account.
            errors.Add("20001", "订单信息的签名内容不正确");
            errors.Add("20002", "商户账号已被冻结");
            errors.Add("20003", "商户交易金额已超过限制");
            errors.Add("20004", "商户制定的银行直连参数不正确");
            errors.Add("20005", "不能使用优惠券");
            errors.Add("20006", "商户账户不允许收款");
            errors.Add("20007", "账户已注销");
            errors.Add("20008", "订单金额小于支付手续费,不能支付");
            errors.Add("20009", "商户不允许银行直连,可能商户没有对网关定制或者定制中没有选择银行直连,请联系快钱客服");
            errors.Add("20010", "您通过快钱向此商户的支付金额超过支付限额,请联系快钱客服");
            errors.Add("20011", "您通过快钱向此商户的支付金额超过单笔订单的支付限额,请联系快钱客服");
            errors.Add("20012", "您通过快钱向此商户的支付金额超过单日的支付总限额,请联系快钱客服");
            errors.Add("20013", "您通过快钱向此商户的支付金额超过单月的支付总限额,请联系快钱客服");
            // 3xxxx report an unavailable payment channel, an order already paid or a missing
            // email.
            errors.Add("30001", "银行不可用");
            errors.Add("30002", "线下支付不可用");
            errors.Add("30003", "电话银行不可用");
            errors.Add("30004", "订单已支付成功,请勿重新支付.");
            errors.Add("30005", "请填写您的电子邮箱");
            // 5xxxx cover payer login and payment problems such as a wrong code, a locked user, a
            // wrong password or a low balance.
            errors.Add("50001", "验证码不正确");
            errors.Add("50002", "用户不存在");
            errors.Add("50003", "用户被冻结");
            errors.Add("50004", "登录次数过多,用户已被锁定");
            errors.Add("50005", "付款人不能和收款人相同");
            errors.Add("50006", "你的操作已超时，请重新提交");
            errors.Add("50007", "账户不正确");
            errors.Add("50008", "密码不正确");
            errors.Add("50009", "余额不足");
            errors.Add("50010", "没有付款权限");
            errors.Add("50011", "不能向个人会员付款");
            errors.Add("50012", "复核错误");
            errors.Add("50013", "您的快钱盾已挂失,无法登录.您可以通过取消挂失或更换后再登录");
            errors.Add("50014", "您输入的快钱盾数据不正确");
            errors.Add("50015", "使用快钱盾遇到未知错误，请联系快钱客服");
            errors.Add("50016", "请使用您的默认用户名登录!");
            errors.Add("50017", "复核重试次数超过3 次,您不能重新复核");
            // 6xxxx reject the currency type, the order number format or the amount format.
            errors.Add("60001", "货币种类不正确! 提示 1：人民币网关；3：预付费卡网关. ");
            errors.Add("60002", "定单号不能为空,不能超过50 位长度");
            errors.Add("60003", "定单号只能包含数字或字母以及中划线和下划线");
            errors.Add("60004", "该笔交易金额格式不正确,必须为整数或者小数");
            errors.Add("60005", "该笔交易金额格式不正确,必须为整数");
            // 7xxxx cover coupon misuse and retry limits.
            errors.Add("70001", "您输入的用户不能使用此优惠券");
            errors.Add("70002", "您尝试使用优惠错误次数超过3 次,请与快钱客服联系");
            errors.Add("70003", "您验证优惠券的用户错误次数超过3 次,请与快钱客服联系");
        }

        /// <summary>
        /// 获取一个错误码对应的文字信息
        /// </summary>
        /// <param name="errCode">错误码</param>
        /// <returns>错误码所对应错误信息</returns>
        public string ErrorMessage(string errCode)
        {
            // An unknown code returns "未知错误！", which differs from the "00000" entry only by the
            // final exclamation mark; a null code makes ContainsKey throw.
            if (errors.ContainsKey(errCode))
                return errors[errCode];
            else
                return "未知错误！";
        }

        /// <summary>
        /// 静态对象
        /// </summary>
        private static Bill99Errors instance = new Bill99Errors();

        /// <summary>
        /// 获取错误对应的信息
        /// </summary>
        /// <param name="errCode">错误码</param>
        /// <returns>错误码所对应信息</returns>
        public static string GetErrorMessage(string errCode)
        {
            // All callers share this instance; its dictionary is written only during construction
            // and is only read afterwards.
            return instance.ErrorMessage(errCode);
        }
    }
}

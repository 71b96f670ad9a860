/*
 * Renders a fixed Chinese error notice stamped with the current server time, then ends the
 * response so nothing else is written after it.
 */
using System;
using System.Web;

using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio
{
    public class Error : BinaryContent
    {
        public override void Initialize()
        {
            base.Initialize();

            this.Response.Write(String.Format(@"<div style='color:red'>服务器好象发生了一个微小的错误，请重试。</div><br>
如果问题仍然存在，请联系公司客服，并请告知出错时间：{0}。<br>
我们为由此给你带来不便深感抱歉。", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            this.End();
        }
    }
}

/*
 * Page block that only runs the base initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    /// <summary>
    /// TryImagePanel 的摘要说明
    /// </summary>
    public class TryImagePanel : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
        }
    }
}

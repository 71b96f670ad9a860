/*
 * Page block that adds nothing to the context beyond the base initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    /// <summary>
    /// MainRightBlock 的摘要说明
    /// </summary>
    public class MainRightBlock : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
            
        }
    }
}

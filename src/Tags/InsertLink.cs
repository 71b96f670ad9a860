using Carpa.Web.Script;

namespace MisaLio.Tags
{
    /// <summary>
    /// InsertLink 的摘要说明
    /// </summary>
    public class InsertLink : Page
    {
        /// <summary>
        /// Only runs base initialization; no context values of its own.
        /// </summary>
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
        }
    }
}

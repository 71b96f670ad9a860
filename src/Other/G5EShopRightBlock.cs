/*
 * Page block with no data of its own; it only runs the base initialization.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
	/// <summary>
	/// G5EShopRightBlock 的摘要说明
	/// </summary>
	public class G5EShopRightBlock : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();

        }
    }
}

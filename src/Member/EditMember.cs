/*
 * Member editing page whose code-behind only runs the base initialization and adds nothing to the
 * context.
 */
using System.Web;

using Carpa.Web.Script;
using Carpa.Web;

namespace MisaLio.Member
{
    public class EditMember : Page
    {
       
        #region Fields

        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();
          
        }
        #endregion
    }
}

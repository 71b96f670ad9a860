/*
 * Code-behind whose Initialize only runs the base page setup and puts nothing into the page
 * context.
 */
using Carpa.Web.Ajax;
using System.Web;
using Carpa.Web.Script;
using Carpa.Common;
using Carpa.Dialog;
using Carpa.Web.Script.Content;

namespace MisaLio.Forum
{
    public class SearchIssue : Page
    {
        public override void Initialize()
        {
            base.Initialize();
        }
    }
}

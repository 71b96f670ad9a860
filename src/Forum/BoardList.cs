/*
 * Builds the forum home page by loading two issue lists: three rows for category 1 and six rows
 * for category 2.
 */
using Carpa.Web.Script;

namespace MisaLio.Forum
{
    public class BoardList : DbPage
    {
        public override void Initialize()
        {
            base.Initialize();

            BoardListHelper helper = new BoardListHelper(DbHelper);
            Context["issues_bulletin"] = helper.QueryIssueList(1, 3);
            Context["issues_productdiscuss"] = helper.QueryIssueList(2, 6);
        }
    }
}

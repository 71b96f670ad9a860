/*
 * Loads the id and name of the boards in classified groups 1 and 2 into the page context, and
 * parses the current board id from the run parameters.
 */
using Carpa.Web.Script;

namespace MisaLio.Forum
{
    public class BoardPanel : DbPage
    {
        public override void Initialize()
        {
            base.Initialize();

            Context["list_bulletin"] = QueryBoardList(1);
            Context["list_productdiscuss"] = QueryBoardList(2);

            Context["boardId"] = DbHelper.ParseCuid(Context.RunParams);
        }

        public IHashObjectList QueryBoardList(ulong classifiedid)
        {
            DbHelper.AddParameter("@classifiedid", classifiedid);
            return DbHelper.Select("select id,name from board where classifiedid=@classifiedid");
        }
    }
}

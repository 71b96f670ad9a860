/*
 * Queries the newest top-level, non-deleted issues across every board in one board category, using
 * the page's shared DbHelper.
 */
using Carpa.Web;
using Carpa.Web.Ajax;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;

namespace MisaLio.Forum
{
    public class BoardListHelper
    {
        DbHelper dbHelper;

        public BoardListHelper(DbHelper dbHelper) 
        {
            this.dbHelper = dbHelper;
        }


        /// <summary>
        /// 查询新闻动态内容
        /// </summary>
        /// <param name="classifiedid">类型id</param>
        /// <param name="count">取出记录数</param>
        /// <returns>返回记录数</returns>
        public IHashObjectList QueryIssueList(ulong classifiedid, int count)
        {
            // The category id is bound as a parameter. The row cap is appended to the SQL text as
            // the integer's string form.
            dbHelper.AddParameter("@classifiedid", classifiedid);
            // Pinned issues come first. The rest are sorted by last reply time, or by post time
            // when there is no reply, because ifnull falls back to adddatetime.
            string sql =  @"select a.id,a.viewnum,a.replynum,a.istop,a.isbest,a.title,a.adddatetime,
                         a.latestRepliedDatetime,b.name username,c.name latestrepliedusername, 
                         ifnull(latestRepliedDatetime, adddatetime) orderdatetime 
                from issue a 
                left join user b on a.userid=b.id 
                left join user c on a.latestreplieduserid=c.id 
                left join board d on a.boardid=d.id
                where d.classifiedid=@classifiedid and a.isdeleted=0 and a.replyissueid=0 
                order by a.istop desc, orderdatetime desc
                limit " + count.ToString();
            return dbHelper.Select(sql);
        }

    }
}

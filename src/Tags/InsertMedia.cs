/*
 * Media insert page that copies the Title request parameter into the template context.
 */
namespace MisaLio.Tags
{
    public class InsertMedia : Carpa.Web.Script.Page
    {
        public override void Initialize()
        {
            base.Initialize();
            Context["Title"] = RequestParams["Title"];
        }
    }
}

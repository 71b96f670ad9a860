/*
 * Registers the site's custom tags with the page platform. RPanel is a SurroundPanel with fixed
 * skin images, and MisaLioTagLibrary lists the tag types. Register merges that library into the
 * existing "Carpa.Content" tag library, so the tags become usable only after Register runs.
 */
using System.Web;
using Carpa.Common;
using Carpa.Web.Script.UI;
using Carpa.Web.Script;

namespace MisaLio.Tags
{
    public class RPanel : SurroundPanel
    {
        /// <summary>
        /// Sets the six images just before calling base.EndRender, replacing any values given for
        /// them in markup.
        /// </summary>
        protected override void EndRender(HtmlTextWriter writer)
        {
            LeftHeaderImage = "~/skin/R1Panel/tl1.gif";
            MiddleHeaderImage = "~/skin/R1Panel/tm1.gif";
            RightHeaderImage = "~/skin/R1Panel/tr1.gif";
            LeftBottomImage = "~/skin/R1Panel/bl.gif";
            MiddleBottomImage = "~/skin/R1Panel/bm.gif";
            RightBottomImage = "~/skin/R1Panel/br.gif";
            base.EndRender(writer);
        }
    }
    public class MisaLioTagLibrary : TagLibrary
    {
        public MisaLioTagLibrary()
        {
            RegisterTag(typeof(HtmlEditor));
            RegisterTag(typeof(RPanel));
            RegisterTag(typeof(R1Panel));
            RegisterTag(typeof(R2Panel));
            RegisterTag(typeof(SurroundPanel));

        }

        public static void Register()
        {
            Carpa.Web.Script.Platform.GetTagLibrary("Carpa.Content").Merge(new MisaLioTagLibrary());
        }
    }
}

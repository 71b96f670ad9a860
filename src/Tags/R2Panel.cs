/*
 * A surround panel that sets its corner and edge images just before it finishes rendering. The
 * header images come from the R2Panel skin and the bottom images from the R1Panel skin. The base
 * EndRender then draws them.
 */
using System.Security.Cryptography;
using Carpa.Web.Script;

namespace MisaLio.Tags
{
    public class R2Panel : SurroundPanel
    {
        protected override void EndRender(HtmlTextWriter writer)
        {
            this.LeftHeaderImage = "~/skin/R2Panel/tl.gif";
            this.MiddleHeaderImage = "~/skin/R2Panel/tm.gif";
            this.RightHeaderImage = "~/skin/R2Panel/tr.gif";
            this.LeftBottomImage = "~/skin/R1Panel/bl.gif";
            this.MiddleBottomImage = "~/skin/R1Panel/bm.gif";
            this.RightBottomImage = "~/skin/R1Panel/br.gif";
            base.EndRender(writer);
        }
    }
}

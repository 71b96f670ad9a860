/*
 * Panel variant that sets its border images when rendering ends: the header images depend on
 * HaveLine, the bottom images are fixed, and the base EndRender then runs with those values.
 */
using System;

namespace MisaLio.Tags
{
    public class R1Panel : SurroundPanel
    {
        /// <summary>
        /// Defaults to false, which selects the plain header images.
        /// </summary>
        private bool _HaveLine = false;
        public bool HaveLine
        {
            get { return _HaveLine; }
            set { _HaveLine = value; }
        }

        private String _TitleiconCssStyle = "";
  
        protected override void EndRender(Carpa.Web.Script.HtmlTextWriter writer)
        {
            // HaveLine true picks the header image set whose file names end in 1; false picks the
            // set without it.
            if (HaveLine)
            {
                this.LeftHeaderImage = "~/skin/R1Panel/tl1.gif";
                this.MiddleHeaderImage = "~/skin/R1Panel/tm1.gif";
                this.RightHeaderImage = "~/skin/R1Panel/tr1.gif";
            }
            else
            {
                this.LeftHeaderImage = "~/skin/R1Panel/tl.gif";
                this.MiddleHeaderImage = "~/skin/R1Panel/tm.gif";
                this.RightHeaderImage = "~/skin/R1Panel/tr.gif";
            }
            // The bottom images are the same in both cases.
            this.LeftBottomImage = "~/skin/R1Panel/bl.gif";
            this.MiddleBottomImage = "~/skin/R1Panel/bm.gif";
            this.RightBottomImage = "~/skin/R1Panel/br.gif";
            base.EndRender(writer);
        }
       
    }
   
}

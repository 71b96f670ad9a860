/*
 * Renders a framed panel as nested floated divs: a header row of three image tiles with an
 * optional caption and link, a bordered content area around the control's body, and a bottom row
 * of three image tiles. EndRender drives the output and calls WriteHeader, WriteMiddle and
 * WriteBottom in that order, each under its NeedWrite flag. Tile sizes come from the image files
 * themselves. Each writer maps the file to a disk path for the current request and opens it with
 * System.Drawing, so rendering needs an HttpContext and the files must exist.
 */
using System.Web.UI;
using Carpa.Web.Script.Content;
using Carpa.Web.Script;
using Carpa;

namespace MisaLio.Tags
{
    public class SurroundPanel : ContentControl
    {
        #region 属性

        /// <summary>
        /// Total panel height in pixels. Only WriteMiddle reads it, subtracting the header and
        /// bottom tile heights to size the content area.
        /// </summary>
        private int height = 0;
        public int Height
        {
            set
            {
                height = value;
            }
            get
            {
                return height;
            }
        }
        /// <summary>
        /// Total panel width in pixels. The header and bottom rows subtract twice the left tile
        /// width to size the middle tile, and the content area subtracts 2 for its borders.
        /// </summary>
        private int _Width = 0;
        public int Width
        {
            set
            {
                _Width = value;
            }
            get
            {
                return _Width;
            }
        }
        private string _Caption = "";

        public string Caption
        {
            set { _Caption = value; }
            get { return _Caption; }
        }

        private string _CaptionTextImageUrl = "";

        /// <summary>
        /// 图片标题，如果设定了此属性，侧边栏标题将放在图片的左边
        /// </summary>
        public string CaptionTextImageUrl
        {
            set { _CaptionTextImageUrl = value; }
            get { return _CaptionTextImageUrl; }
        }

        /// <summary>
        /// When this is empty, no link is written in the header. Otherwise it is converted to an
        /// absolute URL and shown with MoreCaption as a right-floated link.
        /// </summary>
        private string _moreUrl = "";

        public string MoreUrl
        {
            set { _moreUrl = value; }
            get { return _moreUrl; }
        }
        private string _moreCaption = "更多>>";

        public string MoreCaption
        {
            get { return _moreCaption; }
            set { _moreCaption = value; }
        }

        /// <summary>
        /// In WriteMiddle this takes precedence over ContentBackgoundColor; the color is used only
        /// when this is empty.
        /// </summary>
        private string _ContentBackgoundImage = "";

        public string ContentBackgoundImage
        {
            get { return _ContentBackgoundImage; }
            set { _ContentBackgoundImage = value; }
        }

        private string _ContentBackgoundColor = "";

        public string ContentBackgoundColor
        {
            get { return _ContentBackgoundColor; }
            set { _ContentBackgoundColor = value; }
        }

        /// <summary>
        /// Extra CSS appended to the caption's style. When it is set and a caption image is
        /// present, it replaces the caption text's 8px top padding, because the caption container
        /// already carries that padding.
        /// </summary>
        private string _CaptionCssStyle = "";

        public string CaptionCssStyle
        {
            get { return _CaptionCssStyle; }
            set { _CaptionCssStyle = value; }
        }
        /// <summary>
        /// The six tile paths are app-relative. Each writer maps them to disk to read the image's
        /// pixel size and converts them to absolute URLs for the CSS background. The middle width
        /// subtracts the left tile width twice, so a right tile of a different width makes the row
        /// differ from Width.
        /// </summary>
        private string _LeftHeaderImage = "~/skin/R1Panel/tl1.gif";

        public string LeftHeaderImage
        {
            get { return _LeftHeaderImage; }
            set { _LeftHeaderImage = value; }
        }

        private string _MiddleHeaderImage = "~/skin/R1Panel/tm1.gif";

        public string MiddleHeaderImage
        {
            get { return _MiddleHeaderImage; }
            set { _MiddleHeaderImage = value; }
        }

        private string _RightHeaderImage = "~/skin/R1Panel/tr1.gif";


        public string RightHeaderImage
        {
            get { return _RightHeaderImage; }
            set { _RightHeaderImage = value; }
        }

        private string _LeftBottomImage = "~/skin/R1Panel/bl.gif";

        public string LeftBottomImage
        {
            get { return _LeftBottomImage; }
            set { _LeftBottomImage = value; }
        }

        private string _MiddleBottomImage = "~/skin/R1Panel/bm.gif";


        public string MiddleBottomImage
        {
            get { return _MiddleBottomImage; }
            set { _MiddleBottomImage = value; }
        }

        private string _RightBottomImage = "~/skin/R1Panel/br.gif";


        public string RightBottomImage
        {
            get { return _RightBottomImage; }
            set { _RightBottomImage = value; }
        }

        private bool _WriteHeader = true;

        /// <summary>
        /// 是否写入标题栏
        /// </summary>
        public bool NeedWriteHeader
        {
            get { return _WriteHeader; }
            set { _WriteHeader = value; }
        }

        private bool _WriteMiddle = true;

        /// <summary>
        /// 是否写入侧边栏内容
        /// </summary>
        public bool NeedWriteMiddle
        {
            get { return _WriteMiddle; }
            set { _WriteMiddle = value; }
        }

        private bool _WriteBottom = true;

        /// <summary>
        /// 是否写入下边栏
        /// </summary>
        public bool NeedWriteBottom
        {
            get { return _WriteBottom; }
            set { _WriteBottom = value; }
        }

        /// <summary>
        /// Color of the 1px left and right borders drawn around the content area.
        /// </summary>
        private string _LineColor = "#B3C8DD";

        public string LineColor
        {
            get { return _LineColor; }
            set { _LineColor = value; }
        }

        #endregion

        #region 重载方法

        /// <summary>
        /// Runs after the base end rendering and wraps the three optional sections in one div. The
        /// control's body is emitted inside WriteMiddle, so turning NeedWriteMiddle off also drops
        /// the body.
        /// </summary>
        protected override void EndRender(Carpa.Web.Script.HtmlTextWriter writer)
        {
            base.EndRender(writer);
            writer.WriteBeginDiv();
            if (NeedWriteHeader)
                WriteHeader(writer);
            if (NeedWriteMiddle)
                WriteMiddle(writer);
            if (NeedWriteBottom)
                WriteBottom(writer);
            writer.WriteEndTag();
        }

        #endregion

        #region WriteBottom

        /// <summary>
        /// The bottom row takes its height from the left tile, and the middle tile is Width minus
        /// twice the left tile's width. For Width 300 and a 6x8 left image, the middle tile is
        /// 288x8.
        /// </summary>
        public virtual void WriteBottom(Carpa.Web.Script.HtmlTextWriter writer)
        {
            writer.WriteBeginDiv();
            writer.WriteBeginDiv();
            string tempName = System.Web.HttpContext.Current.Request.MapPath(LeftBottomImage);
            System.Drawing.Image tempImage = System.Drawing.Image.FromFile(tempName);
            writer.WriteStyleAttribute(string.Format("float:left;background-repeat:no-repeat;background-image:url(\"{0}\");width:{1}px;height:{2}px", AppUtils.ConvertToAbsoluteUrl(LeftBottomImage), tempImage.Width, tempImage.Height));
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute(string.Format("float:left;background-image:url(\"{0}\");width:{1}px;height:{2}px", AppUtils.ConvertToAbsoluteUrl(MiddleBottomImage), Width - tempImage.Width * 2, tempImage.Height));
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            // The left image is disposed only after the middle tile has used its width, and before
            // the variable is reused for the right tile.
            tempImage.Dispose();
            tempName = System.Web.HttpContext.Current.Request.MapPath(RightBottomImage);
            tempImage = System.Drawing.Image.FromFile(tempName);
            writer.WriteStyleAttribute(string.Format("float:left;background-repeat:no-repeat;background-image:url(\"{0}\");width:{1}px;height:{2}px", AppUtils.ConvertToAbsoluteUrl(RightBottomImage), tempImage.Width, tempImage.Height));
            tempImage.Dispose();
            writer.WriteEndTag();
            // The empty clearing div ends the three floats so the row's outer div spans their
            // height.
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute("clear: both;");
            writer.WriteEndTag();
            writer.WriteEndTag();
        }

        #endregion WriteBottom

        #region WriteMiddle

        public virtual void WriteMiddle(Carpa.Web.Script.HtmlTextWriter writer)
        {
            writer.WriteBeginDiv();
            writer.WriteBeginDiv();
            // Sums the heights of the middle header and middle bottom tiles. The content div's
            // height is Height minus that sum, e.g. 200 - (30 + 8) = 162px.
            string tempName1 = System.Web.HttpContext.Current.Request.MapPath(MiddleHeaderImage);
            System.Drawing.Image tempImage1 = System.Drawing.Image.FromFile(tempName1);
            int tempHeight = tempImage1.Height;
            tempImage1.Dispose();
            tempName1 = System.Web.HttpContext.Current.Request.MapPath(MiddleBottomImage);
            tempImage1 = System.Drawing.Image.FromFile(tempName1);
            tempHeight += tempImage1.Height;
            tempImage1.Dispose();
            // Width minus 2 keeps the outer width at Width once the two 1px borders are added,
            // e.g. 298 + 2 = 300. height:auto!important followed by a fixed height lets browsers
            // that honor !important grow with the content, while the fixed value applies where it
            // is ignored.
            if (_ContentBackgoundImage != "")
                writer.WriteStyleAttribute(string.Format("width:{0}px;border-left:solid 1px " + LineColor + ";border-right:solid 1px  " + LineColor + ";height:auto!important; height:{1}px;float: left;background-image:url(\"" + AppUtils.ConvertToAbsoluteUrl(_ContentBackgoundImage) + "\");", _Width - 2, height - tempHeight));
            else
                if (_ContentBackgoundColor != "")
                    writer.WriteStyleAttribute(string.Format("width:{0}px;border-left:solid 1px " + LineColor + ";border-right:solid 1px  " + LineColor + ";height:auto!important;height:{1}px;float: left;background-color:" + _ContentBackgoundColor + ";", _Width - 2, height - tempHeight));
                else
                    writer.WriteStyleAttribute(string.Format("width:{0}px;border-left:solid 1px " + LineColor + ";border-right:solid 1px  " + LineColor + ";height:auto!important; height:{1}px;float: left;", _Width - 2, height - tempHeight));
            // The control's child content is written inside the bordered div, before that div is
            // closed.
            InvokeBody(writer);
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute("clear: both;");
            writer.WriteEndTag();
            writer.WriteEndTag();
        }

        #endregion WriteMiddle

        #region WriteHeader

        /// <summary>
        /// Builds the header row from a left tile, a middle tile holding the caption block and the
        /// More link, and a right tile. The row and middle tile are sized from the left header
        /// image's dimensions.
        /// </summary>
        public virtual void WriteHeader(Carpa.Web.Script.HtmlTextWriter writer)
        {
            writer.WriteBeginDiv();
            writer.WriteBeginDiv();
            string tempName = System.Web.HttpContext.Current.Request.MapPath(LeftHeaderImage);
            System.Drawing.Image tempImage = System.Drawing.Image.FromFile(tempName);
            writer.WriteStyleAttribute(string.Format("float:left;background-image:url(\"{0}\");background-repeat:no-repeat;width:{1}px;height:{2}px",AppUtils.ConvertToAbsoluteUrl(LeftHeaderImage),tempImage.Width, tempImage.Height));
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute(string.Format("float:left;background-image:url(\"{0}\");background-repeat:repeat-x;width:{1}px;height:{2}px",AppUtils.ConvertToAbsoluteUrl(MiddleHeaderImage), Width - tempImage.Width * 2, tempImage.Height));
            // This inner div spans the same width as the middle tile, so the caption floating left
            // and the link floating right line up across it.
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute(string.Format("width: {0}px;", Width - tempImage.Width * 2));
            // Caption container. It gets a style only if one of the branches below runs, so with
            // neither a caption image nor a caption it has no style.
            writer.WriteBeginDiv();
            // With a caption image, the container takes the padding, and the image is written in
            // its own left-floated div ahead of the caption text.
            if (!string.IsNullOrEmpty(_CaptionTextImageUrl))
            {
                writer.WriteStyleAttribute("padding-top: 8px;padding-right:10px; float: left;");
                writer.WriteBeginDiv();
                writer.WriteStyleAttribute("float: left;");
                writer.WriteText("<img src=\"" + AppUtils.ConvertToAbsoluteUrl(_CaptionTextImageUrl) + "\"/>");
                writer.WriteEndTag();
            }
            if (!string.IsNullOrEmpty(Caption))
            {
                // Without an image, the style and text go straight onto the container. With an
                // image, the text gets its own div so it floats after the image.
                if (string.IsNullOrEmpty(_CaptionTextImageUrl))
                {
                    if (string.IsNullOrEmpty(_CaptionCssStyle))
                        writer.WriteStyleAttribute("float: left; padding-top: 8px;");
                    else
                        writer.WriteStyleAttribute(string.Format("float: left; padding-top: 8px;{0}", _CaptionCssStyle));
                    writer.WriteText(_Caption);
                }
                else
                {
                    writer.WriteBeginDiv();
                    if (string.IsNullOrEmpty(_CaptionCssStyle))
                        writer.WriteStyleAttribute("float: left; padding-top: 8px;");
                    else
                        writer.WriteStyleAttribute(string.Format("float: left; {0}", _CaptionCssStyle));
                    writer.WriteText(_Caption);
                    writer.WriteEndTag();
                }


            }
            writer.WriteEndTag();
            // The link floats right inside the same inner div, after the caption container.
            if (!string.IsNullOrEmpty(_moreUrl))
            {
                writer.WriteBeginDiv();
                writer.WriteStyleAttribute("padding-top: 8px;padding-right:10px; float: right;");
                writer.WriteText("<a href=\"" + AppUtils.ConvertToAbsoluteUrl(_moreUrl) + "\" target=\"_self\"><font color=\"#939393\">" + _moreCaption + "</font></a>");
                writer.WriteEndTag();
            }
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute("clear: both;");
            writer.WriteEndTag();
            // These two closes end the inner width div and the middle tile div opened before the
            // caption.
            writer.WriteEndTag();
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            // The left header image stays open until here because its width and height sized both
            // the middle tile and its inner div.
            tempImage.Dispose();
            tempName = System.Web.HttpContext.Current.Request.MapPath(RightHeaderImage);
            tempImage = System.Drawing.Image.FromFile(tempName);
            writer.WriteStyleAttribute(string.Format("float:left;background-image:url(\"{0}\");background-repeat:no-repeat;width:{1}px;height:{2}px", AppUtils.ConvertToAbsoluteUrl(RightHeaderImage), tempImage.Width, tempImage.Height));
            tempImage.Dispose();
            writer.WriteEndTag();
            writer.WriteBeginDiv();
            writer.WriteStyleAttribute("clear: both;");
            writer.WriteEndTag();
            writer.WriteEndTag();
        }

        #endregion WriteHeader

    }
}

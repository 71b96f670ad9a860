/*
 * Server control that renders a rich-text editor as a three-row table: a toolbar, an iframe
 * editing area and a footer of mode buttons. While rendering, each toolbar item and footer button
 * is recorded in commands against its command name. InitScript passes commands, guid, autoSave and
 * text as script properties of the client type MisaLio.Tags.HtmlEditor and registers the script
 * file and the FileController proxy. Width and Height live in Style and default to 600 by 200 when
 * left at zero.
 */
using System.Reflection;
using System.Collections.Generic;
using Carpa.Web.Script;
using Carpa.Web.Script.Content;
using Carpa.Web.Script.UI;

namespace MisaLio.Tags
{
    public class HtmlEditor : ContentControl
    {
        /// <summary>
        /// Used both as the CSS class and as the client script type name.
        /// </summary>
        private const string cHtmlEditor = "HtmlEditor";
        private string guid = null;
        private bool autoSave = false;
        private string text = "";
        private ToolBar toolBar;
        /// <summary>
        /// Maps each client-side item id to its command name; keys must be unique, because
        /// Dictionary.Add throws ArgumentException on a repeated id.
        /// </summary>
        private Dictionary<string, object> commands = new Dictionary<string, object>();

        protected override string GetCssClass()
        {
            return cHtmlEditor;
        }

        protected override string GetScriptTypeName()
        {
            return cHtmlEditor;
        }

        protected override string GetScriptNamespace()
        {
            return "MisaLio.Tags";
        }

        protected override void InitScript()
        {
            base.InitScript();
            Page.RegisterScriptResourceInclude("Tags/MisaLio.js");
            // Registers the script proxy for FileController from this same assembly, so client
            // code can call GetFileUrl.
            Page.RegiserWebServiceScriptInclude(Assembly.GetExecutingAssembly().GetName().Name, "MisaLio.Tags.FileController");
            AddScriptProperty("guid", GUID);
            AddScriptProperty("autoSave", AutoSave);
            AddScriptProperty("commands", commands);
            AddScriptProperty("text", text);
        }

        /// <summary>
        /// Opens the outer table that the final WriteEndTag in EndRender closes.
        /// </summary>
        protected override void BeginRender(HtmlTextWriter writer)
        {
            base.BeginRender(writer);
            writer.WriteBeginTable();
            writer.WriteTableAttribute();
        }

        /// <summary>
        /// Zero size counts as unset: width becomes 600 and height 200 before the base class
        /// renders and the iframe is sized.
        /// </summary>
        protected override void EndRender(HtmlTextWriter writer)
        {
            if (Width == 0)
            {
                Width = 600;
            }
            if (Height == 0)
            {
                Height = 200;
            }
            base.EndRender(writer);
            //toolBar
            writer.WriteBeginTr();
            writer.WriteBeginTd();
            RenderToolBar(writer);
            writer.WriteEndTag();
            writer.WriteEndTag();

            //editor
            writer.WriteBeginTr();
            writer.WriteBeginTd();
            writer.WriteBeginDiv();
            writer.WriteClassAttribute("HtmlEditorBody");
            writer.WriteBeginIFrame();
            // The iframe id is the control's ClientID plus "_iframe".
            writer.WriteIdAttribute(this.ClientID + "_iframe");
            CssStyleCollection style = new CssStyleCollection();
            // The iframe is narrower and shorter than the control, e.g. the default 600 by 200
            // gives a 598 by 150 pixel iframe.
            style.Width = Width - 2;
            style.Height = Height - 50;
            writer.WriteStyleAttribute(style.Value);
            writer.WriteAttribute("frameborder", 0);
            // Closes iframe, div, td and tr in that order; the last WriteEndTag of the method then
            // closes the table.
            writer.WriteEndTag();
            writer.WriteEndTag();
            writer.WriteEndTag();
            writer.WriteEndTag();

            //footerBar
            writer.WriteBeginTr();
            writer.WriteBeginTd();
            RenderFooterBar(writer);
            writer.WriteEndTag();
            writer.WriteEndTag();

            writer.WriteEndTag();
        }

        /// <summary>
        /// Builds a new toolbar without bottom line or handle, so items from any earlier render are
        /// not carried over.
        /// </summary>
        private void NewToolBar()
        {
            toolBar = CreateControl<ToolBar>();
            toolBar.ShowBottomLine = false;
            toolBar.ShowHandle = false;
        }

        /// <summary>
        /// Items appear in this order; a true beginGroup starts a new group at fontName, bold,
        /// justifyLeft and insertLink, and the two font items are 25 by 10 images rather than
        /// buttons.
        /// </summary>
        private void RenderToolBar(HtmlTextWriter writer)
        {
            NewToolBar();

            AddButton("undo", "撤销");
            AddButton("redo", "重做");
            AddImage("fontName", 25, 10, true);
            AddImage("fontSize", 25, 10, false);
            AddButton("bold", "粗体", true);
            AddButton("italic", "斜体");
            AddButton("underline", "下划线");
            AddButton("justifyLeft", "左对齐", true);
            AddButton("justifyCenter", "居中对齐");
            AddButton("justifyRight", "右对齐");
            AddButton("fontColor", "文字颜色");
            AddButton("bgColor", "背景颜色");
            AddButton("cleanCode", "清除代码");
            AddButton("insertLink", "插入链接", true);
            AddButton("insertImg", "插入图片");
            AddButton("insertSwf", "插入Flash动画");
            AddButton("insertWmv", "插入windows media");
            AddButton("insertRm", "插入real media");
            AddButton("insertFace", "插入表情");
            toolBar.RenderTag(writer);

        }

        /// <summary>
        /// Each footer button gets ID control ID plus "_" plus command, e.g. "editor1_design", is
        /// 22 pixels high, takes its icon from ~/images/htmleditor/, and is recorded in commands
        /// under that ID.
        /// </summary>
        private void RenderFooterButton(HtmlTextWriter writer,string id, string text, int width)
        {
            Button btn = CreateControl<Button>();
            btn.Style.Margin = "0px 0px 0px 15px";
            btn.ID = ID + "_" + id;
            btn.Text = text;
            btn.IconSrc = "~/images/htmleditor/" + id + ".gif";
            btn.Width = width;
            btn.Height = 22;
            btn.RenderTag(writer);
            commands.Add(btn.ID, id);
        }

        private void RenderFooterBar(HtmlTextWriter writer)
        {
            //toolbar
            writer.WriteBeginDiv();
            // Footer buttons sit in a div styled as a toolbar without a top line, rendered as
            // plain Buttons rather than ToolBar items.
            writer.WriteClassAttribute("ToolBar ToolBarNoTopLine");
            RenderFooterButton(writer, "design", "设计", 60);
            RenderFooterButton(writer, "preview", "预览", 60);
            RenderFooterButton(writer, "viewcode", "源码", 60);
            RenderFooterButton(writer, "minus", "", 30);
            RenderFooterButton(writer, "plus", "", 30);
            writer.WriteEndTag();
        }

        private void AddButton(string name, string hint)
        {
            AddButton(name, hint, false);
        }

        /// <summary>
        /// Toolbar icon path, e.g. bold gives ~/images/htmlEditor/bold.gif.
        /// </summary>
        private string GetImageUrl(string name)
        {
            return "~/images/htmlEditor/" + name + ".gif";
        }

        /// <summary>
        /// Adds the item to the current toolbar and maps its RealName to the command name, so
        /// NewToolBar must have run first.
        /// </summary>
        private void AddItem(ToolItem item, string name)
        {
            toolBar.AddItem(item);
            commands.Add(item.RealName, name);
        }

        private void AddButton(string name, string hint, bool beginGroup)
        {
            ToolButton btn = CreateControl<ToolButton>();
            btn.Name = name;
            btn.IconSrc = GetImageUrl(name);
            btn.Hint = hint;
            btn.BeginGroup = beginGroup;
            AddItem(btn,name);
        }

        private void AddImage(string name, int width, int height, bool beginGroup)
        {
            ToolImage img = CreateControl<ToolImage>();
            img.ImageSrc = GetImageUrl(name);
            img.Width = width;
            img.Height = height;
            img.BeginGroup = beginGroup;
            AddItem(img, name);
        }

        private void AddSeperator()
        {
            ToolSeperator sep = CreateControl<ToolSeperator>();
            toolBar.AddItem(sep);
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Passed to the client script as the guid property.
        /// </summary>
        public string GUID
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        public bool AutoSave
        {
            get
            {
                return autoSave;
            }
            set
            {
                autoSave = value;
            }
        }

        /// <summary>
        /// Stored in Style.Width; 0 means unset, and EndRender then substitutes 600.
        /// </summary>
        public int Width
        {
            get
            {
                return Style.Width;
            }
            set
            {
                Style.Width = value;
            }
        }

        /// <summary>
        /// Stored in Style.Height; 0 means unset, and EndRender then substitutes 200.
        /// </summary>
        public int Height
        {
            get
            {
                return Style.Height;
            }
            set
            {
                Style.Height = value;
            }
        }
    }
}

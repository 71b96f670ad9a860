// Stand-in for the Carpa framework's tag controls: the control base, the HTML writer, the tool bar
// and button that the site's tags use, the tag library and the verification code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Carpa.Web.Common;
using Carpa.Web.Script.Content;
using Carpa.Web.Script.UI;

namespace Carpa.Web.Script
{
    /// <summary>Writes HTML; attributes go to the tag that was begun last until content follows.</summary>
    public class HtmlTextWriter
    {
        readonly TextWriter writer;
        readonly Stack<string> openTags = new Stack<string>();
        bool startTagOpen;

        public HtmlTextWriter(TextWriter writer)
        {
            this.writer = writer;
        }

        void CloseStartTag()
        {
            if (startTagOpen)
                writer.Write(">");
            startTagOpen = false;
        }

        public void WriteBeginTag(string tag)
        {
            CloseStartTag();
            writer.Write("<" + tag);
            openTags.Push(tag);
            startTagOpen = true;
        }

        public void WriteBeginTable() { WriteBeginTag("table"); }
        public void WriteBeginTr() { WriteBeginTag("tr"); }
        public void WriteBeginTd() { WriteBeginTag("td"); }
        public void WriteBeginDiv() { WriteBeginTag("div"); }
        public void WriteBeginIFrame() { WriteBeginTag("iframe"); }

        public void WriteAttribute(string name, object value)
        {
            writer.Write(string.Format(" {0}=\"{1}\"", name, HttpUtility.HtmlAttributeEncode(Convert.ToString(value))));
        }

        public void WriteTableAttribute()
        {
            WriteAttribute("cellpadding", 0);
            WriteAttribute("cellspacing", 0);
        }

        public void WriteClassAttribute(string cssClass) { WriteAttribute("class", cssClass); }
        public void WriteIdAttribute(string id) { WriteAttribute("id", id); }
        public void WriteStyleAttribute(string style) { WriteAttribute("style", style); }

        /// <summary>Writes the text as it is (it may hold markup).</summary>
        public void WriteText(string text)
        {
            CloseStartTag();
            writer.Write(text);
        }

        public void WriteEndTag()
        {
            CloseStartTag();
            writer.Write("</" + openTags.Pop() + ">");
        }
    }

    public class TagLibrary
    {
        readonly List<Type> tags = new List<Type>();

        protected void RegisterTag(Type type)
        {
            tags.Add(type);
        }

        public void Merge(TagLibrary library)
        {
            tags.AddRange(library.tags);
        }

        public bool Contains(Type type)
        {
            return tags.Contains(type);
        }
    }

    public static class Platform
    {
        static readonly Dictionary<string, TagLibrary> libraries = new Dictionary<string, TagLibrary>();

        public static TagLibrary GetTagLibrary(string name)
        {
            lock (libraries)
            {
                TagLibrary library;
                if (!libraries.TryGetValue(name, out library))
                    libraries[name] = library = new TagLibrary();
                return library;
            }
        }
    }
}

namespace Carpa.Web.Script.Content
{
    /// <summary>A tag: it renders itself with an HtmlTextWriter.</summary>
    public class ContentControl
    {
        static int lastId;
        string clientId;
        readonly CssStyleCollection style = new CssStyleCollection();

        public ContentControl()
        {
            Page = new Page();
        }

        public string ID { get; set; }

        public string ClientID
        {
            get
            {
                if (!string.IsNullOrEmpty(ID))
                    return ID;
                if (clientId == null)
                    clientId = "ctl" + System.Threading.Interlocked.Increment(ref lastId);
                return clientId;
            }
        }

        public CssStyleCollection Style
        {
            get { return style; }
        }

        public Page Page { get; internal set; }

        protected virtual string GetCssClass() { return GetType().Name; }
        protected virtual string GetScriptTypeName() { return GetType().Name; }
        protected virtual string GetScriptNamespace() { return GetType().Namespace; }

        protected virtual void InitScript()
        {
        }

        /// <summary>A property of the tag's client script object; no client script is written here.</summary>
        protected void AddScriptProperty(string name, object value)
        {
        }

        protected virtual void BeginRender(HtmlTextWriter writer)
        {
        }

        protected virtual void EndRender(HtmlTextWriter writer)
        {
        }

        /// <summary>Writes the tag's body, the content between its start and end tags (none at a tag's own URL).</summary>
        protected void InvokeBody(HtmlTextWriter writer)
        {
        }

        protected T CreateControl<T>() where T : ContentControl, new()
        {
            T control = new T();
            control.Page = Page;
            return control;
        }

        public void RenderTag(HtmlTextWriter writer)
        {
            InitScript();
            BeginRender(writer);
            EndRender(writer);
        }

        internal static string Url(string url)
        {
            return WebUtils.ConvertUrl(url);
        }
    }
}

namespace Carpa.Web.Script.UI
{
    public class CssStyleCollection
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public string Margin { get; set; }

        public string Value
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (Width != 0) sb.AppendFormat("width:{0}px;", Width);
                if (Height != 0) sb.AppendFormat("height:{0}px;", Height);
                if (!string.IsNullOrEmpty(Margin)) sb.AppendFormat("margin:{0};", Margin);
                return sb.ToString();
            }
        }
    }

    public class ToolItem : ContentControl
    {
        public bool BeginGroup { get; set; }

        public string RealName
        {
            get { return ClientID; }
        }

        protected override void BeginRender(HtmlTextWriter writer)
        {
            if (BeginGroup)
            {
                writer.WriteBeginTag("span");
                writer.WriteClassAttribute("ToolSeperator");
                writer.WriteEndTag();
            }
        }
    }

    public class ToolButton : ToolItem
    {
        public string Name { get; set; }
        public string IconSrc { get; set; }
        public string Hint { get; set; }

        protected override void BeginRender(HtmlTextWriter writer)
        {
            base.BeginRender(writer);
            writer.WriteBeginTag("span");
            writer.WriteIdAttribute(RealName);
            writer.WriteClassAttribute("ToolButton");
            writer.WriteAttribute("title", Hint);
            writer.WriteBeginTag("img");
            writer.WriteAttribute("src", Url(IconSrc));
            writer.WriteEndTag();
            writer.WriteEndTag();
        }
    }

    public class ToolImage : ToolItem
    {
        public string ImageSrc { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        protected override void BeginRender(HtmlTextWriter writer)
        {
            base.BeginRender(writer);
            writer.WriteBeginTag("img");
            writer.WriteIdAttribute(RealName);
            writer.WriteAttribute("src", Url(ImageSrc));
            writer.WriteAttribute("width", Width);
            writer.WriteAttribute("height", Height);
            writer.WriteEndTag();
        }
    }

    public class ToolSeperator : ToolItem
    {
        public ToolSeperator()
        {
            BeginGroup = true;
        }
    }

    public class ToolBar : ContentControl
    {
        readonly List<ToolItem> items = new List<ToolItem>();

        public bool ShowBottomLine { get; set; }
        public bool ShowHandle { get; set; }

        public void AddItem(ToolItem item)
        {
            items.Add(item);
        }

        protected override void BeginRender(HtmlTextWriter writer)
        {
            writer.WriteBeginDiv();
            writer.WriteIdAttribute(ClientID);
            writer.WriteClassAttribute(ShowBottomLine ? "ToolBar" : "ToolBar ToolBarNoBottomLine");
            if (ShowHandle)
            {
                writer.WriteBeginTag("span");
                writer.WriteClassAttribute("ToolBarHandle");
                writer.WriteEndTag();
            }
            foreach (ToolItem item in items)
                item.RenderTag(writer);
        }

        protected override void EndRender(HtmlTextWriter writer)
        {
            writer.WriteEndTag();
        }
    }

    public class Button : ContentControl
    {
        public string Text { get; set; }
        public string IconSrc { get; set; }

        public int Width
        {
            get { return Style.Width; }
            set { Style.Width = value; }
        }

        public int Height
        {
            get { return Style.Height; }
            set { Style.Height = value; }
        }

        protected override void BeginRender(HtmlTextWriter writer)
        {
            writer.WriteBeginTag("button");
            writer.WriteIdAttribute(ClientID);
            writer.WriteAttribute("type", "button");
            writer.WriteStyleAttribute(Style.Value);
            writer.WriteBeginTag("img");
            writer.WriteAttribute("src", Url(IconSrc));
            writer.WriteEndTag();
            writer.WriteText(HttpUtility.HtmlEncode(Text));
            writer.WriteEndTag();
        }
    }

    /// <summary>The code that the verification code image of this session shows.</summary>
    public static class VerificationCode
    {
        internal const string SessionKey = "__VerificationCode";

        public static string LastValue
        {
            get { return HttpContext.Current.Session[SessionKey] as string; }
        }
    }
}

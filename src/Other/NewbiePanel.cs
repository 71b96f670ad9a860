/*
 * Newbie help panel that builds a fixed list of four Chinese how-to questions, each linking to one
 * section of the quick-start page through its Pos value, and hands the list to the template.
 */
using Carpa.Web.Script;

namespace MisaLio.Other
{
    public class NewbiePanel : Page
    {
        public override void Initialize()
        {
            base.Initialize();
            
            IHashObjectList list = new HashObjectList();
            // Each HashObject pairs the key array with the value array by position, giving every
            // entry a name and a resolved url.
            list.Add(new HashObject(new string[] { "name", "url" }, new object[] { "如何开账？", Context.ConvertUrl("~/Other/QuickStart.gspx?Pos=qstart1") }));
            list.Add(new HashObject(new string[] { "name", "url" }, new object[] { "如何处理日常业务？", Context.ConvertUrl("~/Other/QuickStart.gspx?Pos=qstart2") }));
            list.Add(new HashObject(new string[] { "name", "url" }, new object[] { "如何查询业务报表？", Context.ConvertUrl("~/Other/QuickStart.gspx?Pos=qstart3") }));
            list.Add(new HashObject(new string[] { "name", "url" }, new object[] { "如何获得使用财务报表？", Context.ConvertUrl("~/Other/QuickStart.gspx?Pos=qstart4") }));
            Context["list"] = list;
        }
    }
}

/*
 * Prepares footer data: the current year, a link target and three tracking script snippets. When
 * the request has an id parameter, links open in _blank and the exclusion flag for Get51laScript
 * comes from the x51 parameter. Otherwise links open in _self and the flag comes from the run
 * parameters.
 */
using System;
using Carpa.Web.Script;

namespace MisaLio.Other
{
    /// <summary>
    /// MainFooter 的摘要说明
    /// </summary>
    public class MainFooter : Page
    {
        public override void Initialize()
        {
            // 执行基类的方法
            base.Initialize();
            Context["year"] = DateTime.Now.Year;

            if (this.Request["id"] != null)
            {
                // A missing x51 value converts to false; text other than true or false, in any
                // case, throws FormatException.
                Boolean isexcept = Convert.ToBoolean(this.Request["x51"]);
                Context["TargetType"] = "_blank";
                Context["x51laScript"] = AppUtils.Get51laScript(isexcept);
            }
            else
            {
                Boolean isexcept = Convert.ToBoolean(Context.RunParams);
                Context["TargetType"] = "_self";
                Context["x51laScript"] = AppUtils.Get51laScript(isexcept);
            }

            Context["googleScript"] = GetGoogleScript();
            Context["baiduScript"] = GetBaiduScript();
        }

        #region 百度统计

        /// <summary>
        /// Returns an empty string on an intranet. Otherwise it returns a script that writes the
        /// loader tag with the page's own protocol.
        /// </summary>
        private string GetBaiduScript()
        {
            if (AppUtils.IsIntranet)
                return string.Empty;

            return "<script type=\"text/javascript\">  \r\n " +
                   "var _bdhmProtocol = ((\"https:\" == document.location.protocol) ? \" https://\" : \" http://\");  \r\n " +
                   "document.write(unescape(\"%3Cscript src='\" + _bdhmProtocol + \"hm.baidu.com/h.js%3FYOUR_BAIDU_SITE_ID' type='text/javascript'%3E%3C/script%3E\")); \r\n" +
                   "</script>";
        }




        #endregion

        /// <summary>
        /// Same intranet rule; the snippet loads ga.js asynchronously from the ssl or www host that
        /// matches the page protocol.
        /// </summary>
        private string GetGoogleScript()
        {
            if (AppUtils.IsIntranet)
                return string.Empty;

            return @"<script type='text/javascript'>

                      var _gaq = _gaq || [];
                      _gaq.push(['_setAccount', 'UA-XXXXXXXX-X']);
                      _gaq.push(['_trackPageview']);

                      (function() {
                        var ga = document.createElement('script'); ga.type = 'text/javascript'; ga.async = true;
                        ga.src = ('https:' == document.location.protocol ? 'https://ssl' : 'http://www') + '.google-analytics.com/ga.js';
                        var s = document.getElementsByTagName('script')[0]; s.parentNode.insertBefore(ga, s);
                      })();

                    </script>";
        }

    }
}

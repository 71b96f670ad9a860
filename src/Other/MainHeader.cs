/*
 * Builds the site header. Initialize parses semicolon-separated name=value run parameters and uses
 * them to set whether the software login area shows, which of six menu buttons is lit, and whether
 * the system notice from the config table appears. It also records login state, the URL to return
 * to and a product id from the request. Logout is exposed as a web method.
 */
using System;
using Carpa.Web.Script;
using Carpa.Web.Ajax;
using Carpa.Data;
using MisaLio.Member;

namespace MisaLio.Other
{
    public class MainHeader : Page
    {

        public override void Initialize()
        {
            base.Initialize();

            IHashObject runParams = GetRunParamValues();

            SetSoftwareLoginVisible(runParams);
            SetLightMenuButton(runParams);
            SetSysInfoContext(runParams);

            MemberHelper.CheckLoginInfo();
            Context["loginUserName"] = AppUtils.LoginUserName;
            Context["haveLogined"] = AppUtils.HasLogin;
            // A redirectUrl already in the context takes priority over the raw request URL.
            Context["currentUrl"] = Context["redirectUrl"] != null ? Context["redirectUrl"] : Request.RawUrl;

            Context["productid"] = DbHelper.ParseCuid(Request["id"]);
        }

        private void SetSysInfoContext(IHashObject paramValues)
        {
            // Defaults are written first, so the template has values even when the notice is not
            // requested.
            Context["show"] = false;
            Context["value"] = "";

            bool show = false;
            // The notice is read only when showsysinfo is present and converts to true, as in
            // showsysinfo=true.
            if (paramValues.ContainsKey("showsysinfo"))
                show = Convert.ToBoolean(paramValues["showsysinfo"]);
            if (!show)
                return;

            IHashObject r = getSysInfo();
            Context["show"] = r["show"];
            Context["value"] = r["value"];
        }

        private IHashObject getSysInfo()
        {
            IHashObject result = new HashObject();
            using (DbHelper dbHelper = AppUtils.CreateDbHelper())
            {
                // A missing config row or a value that is blank after trimming gives show false
                // and an empty value.
                IHashObject temp = dbHelper.SelectFirstRow("select value from config where name like 'sysNewInform'");
                if (temp != null && !string.IsNullOrEmpty(temp["value"].ToString().Trim()))
                {
                    result["show"] = true;
                    // Six groups of four non-breaking spaces are added as trailing padding after
                    // the notice text.
                    result["value"] = temp["value"].ToString() + "&nbsp;&nbsp;&nbsp;&nbsp;" + "&nbsp;&nbsp;&nbsp;&nbsp;" + "&nbsp;&nbsp;&nbsp;&nbsp;" + "&nbsp;&nbsp;&nbsp;&nbsp;" + "&nbsp;&nbsp;&nbsp;&nbsp;" + "&nbsp;&nbsp;&nbsp;&nbsp;";
                }
                else
                {
                    result["show"] = false;
                    result["value"] = "";
                }
                return result;
            }
        }

        private IHashObject GetRunParamValues()
        {
            IHashObject r = new HashObject();
            if (Context.RunParams != null)
            {
                // Run parameters look like visible=false;lightindex=3. Empty segments, such as one
                // after a trailing semicolon, are skipped. Each other segment is split at '=' into
                // key and value, and a later duplicate key overwrites an earlier one.
                string[] tParams = Context.RunParams.ToString().Split(';');
                for (int i = 0; i < tParams.Length; i++)
                {
                    if (string.IsNullOrEmpty(tParams[i])) continue;
                    string[] tValues = tParams[i].Split('=');
                    r[tValues[0]] = tValues[1];
                   
                }
            }
            return r;
        }

        private void SetSoftwareLoginVisible(IHashObject paramValues)
        {
            Context["visible"] = true;
            // The login area stays visible unless a visible parameter says otherwise.
            if (paramValues.ContainsKey("visible")) Context["visible"] = Convert.ToBoolean(paramValues["visible"]);

        }

        private void SetLightMenuButton(IHashObject paramValues)
        {
            string tempURL = AppUtils.ConvertToAbsoluteUrl("~/Images");
            Context["lightindex"] = 1;
            // Buttons 1 to 6 all start with their off image.
            for (int i = 1; i < 7; i++)
            {
                Context["path" + i] = tempURL + "/" + "btnheader" + i + "_off.gif";
            }
                
            int lightIndex = 1;

            if (paramValues.ContainsKey("lightindex"))
            {
                lightIndex = Convert.ToInt32(paramValues["lightindex"]);
                Context["lightindex"] = lightIndex;


            }

            // Only the chosen button switches to its on image, so lightindex=3 sets path3 to
            // .../btnheader3_on.gif; without the parameter, button 1 is lit.
            Context["path" + lightIndex] = tempURL + "/" + "btnheader" + lightIndex + "_on.gif";
            Context["path"] = tempURL;
            
        }

        [WebMethod]
        public void Logout()
        {
            MemberHelper.Logout();
        }
    }
}

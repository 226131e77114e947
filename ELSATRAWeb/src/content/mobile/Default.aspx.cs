/*
 * Guards the mobile page. Visitors who are not signed in go to the external domain, and sessions
 * missing the device, menu or selected-device entries go back to the main content page. On
 * postback it clears the media-player flag, records the session device's ID in the shared log
 * entry, and drops the last menu item from the session menu. It then redirects to the web
 * service's Default page. JSRedirect writes an inline script that sends the browser to a URL,
 * first stepping back through history unless bHistory is true.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Web.Security.AntiXss;


public partial class content_mobile_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Request.IsAuthenticated)
        {
            // Response.Redirect ends the request here, so the checks below run only for signed-in
            // users.
            Response.Redirect(String.Format("http://{0}", Global.MYAVBOX_DOMAIN));
        }

        if (( Session["Device"] == null ) || 
            (  Session["Menu"] == null ) ||
            (  Session["SelectedDevice"] == null ))
        {
            Response.Redirect("~/content/Default.aspx");
        }

        if ( IsPostBack )
        {
            // fixes going back in history and the intermittent blank screen "POSTED DATA Cannot be shown"
            Session["bMediaPlayerShow"] = false;

            // A null session value converts to 0, while text that is not numeric or lies outside
            // the Int16 range throws.
            int nJavaScreenWidth = System.Convert.ToInt16((string)Session["ScreenWidth"]);
            int nJavaScreenHeight = System.Convert.ToInt16((string)Session["ScreenHeight"]);

            Global.DeviceStructure deviceInfo = (Global.DeviceStructure)Session["Device"];
            Global.LogEntry.DeviceID = deviceInfo.DeviceID.ToString();

            // Remove last item from a list
            List<Global.MenuItem> mi = new List<Global.MenuItem>((List<Global.MenuItem>)Session["Menu"]);
            int nDel = mi.Count - 1;
            // The Count check keeps RemoveAt from being called on an empty menu, where nDel would
            // be -1.
            if (mi.Count > 0)
            {
                mi.RemoveAt(nDel);
                // Store List back into Sesson object
                Session["Menu"] = new List<Global.MenuItem>(mi);
            }


            string sURLLocation = String.Format(Global.AVBOXWS_URL + "/Default.aspx");

            if (nJavaScreenWidth > 1000)
            {
                sURLLocation = String.Format(Global.AVBOXWS_URL + "/Default.aspx");
            }
            else if (nJavaScreenWidth > 200)
            {
                sURLLocation = String.Format(Global.AVBOXWS_URL + "/Default.aspx");
            }

            Response.Redirect(sURLLocation);
            return;
        }
    }


    protected void JSRedirect(string strUrl, bool bHistory)
    {
        Response.Write("<script language=javascript>");
        Response.Write("{");
        if (false == bHistory)
        {
            Response.Write(" var Backlen=history.length;");
            Response.Write(" history.go(-Backlen);");
        }
        Response.Write(" window.location.href='" + strUrl + "'; ");
        Response.Write("}");
        Response.Write("</SCRIPT>");
    }

}

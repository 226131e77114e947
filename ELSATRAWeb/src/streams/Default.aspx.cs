/*
 * Redirects every request for this page to the host named by Global.MYAVBOX_DOMAIN.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class streams_Default : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // This overload also ends the response, so no later page code runs.
        Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));
    }
}

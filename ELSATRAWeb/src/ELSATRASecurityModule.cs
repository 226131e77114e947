using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using WMPLib;

/// <summary>
/// ELSATRASecurityModule Class to redirect unauthenticated requests for mobile pages to the home domain.
/// </summary>
public class ELSATRASecurityModule : IHttpModule
{
  public ELSATRASecurityModule()
  {
  }


  /// <summary>
  /// Name of the module.
  /// </summary>
  #region  INITIALIZE IHttpModule IMPLEMENTATION
  public string ModuleName
  {
    get { return "ELSATRASecurityModule"; }
  }


  /// <summary>
  /// Top-level handler, registers appllication-level events.
  /// </summary>
  public void Init(HttpApplication application)
  {
        // These handlers run on every request that passes through this application's pipeline, not
        // only on mobile pages.
        // Checked once forms authentication has run: at BeginRequest no request is authenticated yet.
        application.PostAuthenticateRequest += (new EventHandler(this.Application_PostAuthenticateRequest));
        application.EndRequest += (new EventHandler(this.Application_EndRequest));
  }
  #endregion


  /// <summary>
  /// Handler method for Post Authenticate Request event.
  /// </summary>
  #region  START APPICATION EVENTS
  private void Application_PostAuthenticateRequest(Object source, EventArgs e)
  {
    // The sender of PostAuthenticateRequest is the HttpApplication the handler was attached to in Init, so
    // the cast holds.
    HttpApplication srcApp = (HttpApplication) source;
    HttpContext context = srcApp.Context;

    string strIncomingURL = context.Request.FilePath;
    string strURLExtension = System.Web.VirtualPathUtility.GetExtension(strIncomingURL);
    string strIncomingClientIP = context.Request.UserHostAddress;


	// ToLower makes the match case-insensitive, and any path with a "/mobile/" segment at any
	// depth is caught. "/mobile" with no trailing slash is not matched.
	if (strIncomingURL.ToLower().Contains("/mobile/") && context.Request.IsAuthenticated != true)
	{
		// Only the host is sent, so the visitor lands on the home domain's root. The requested
		// path and query string are dropped.
		context.Response.Redirect(string.Format("http://{0}", Global.MYAVBOX_DOMAIN));

		return;
	}
  }


  /// <summary>
  /// Handler method for End Request event.
  /// </summary>
  private void Application_EndRequest(Object source, EventArgs e)
  {
    HttpApplication srcApp = (HttpApplication) source;
    HttpContext context = srcApp.Context;

    string strIncomingURL = context.Request.FilePath;
    string strURLExtension = System.Web.VirtualPathUtility.GetExtension(strIncomingURL);

    return;

  }
  #endregion



  /// <summary>
  /// Instance never requires disposing.
  /// </summary>
  public void Dispose()
  {
  }
}

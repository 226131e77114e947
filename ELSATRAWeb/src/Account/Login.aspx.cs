/// <summary>
/// Runs the login page: Page_Load passes the incoming ReturnUrl on to the register link,
/// LoginUser_LoginError explains a failed login from the membership record, and LoginUser_LoggedIn
/// stores a rights flag in session. After a successful login it also sends the user back to
/// ReturnUrl, but only when IsLocalUrl accepts it.
/// </summary>
public class Account_Login : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected System.Web.UI.WebControls.HyperLink RegisterHyperLink;
    protected System.Web.UI.WebControls.Login LoginUser;
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return (System.Web.Profile.DefaultProfile)this.Context.Profile;
        }
    }
    protected ASP.global_asax ApplicationInstance {
        get {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, System.EventArgs e) {
        // UrlEncode keeps characters such as & or ? in ReturnUrl inside the one parameter; a
        // missing ReturnUrl leaves the parameter empty.
        RegisterHyperLink.NavigateUrl = "Register.aspx?ReturnUrl=" + System.Web.HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
    }
    protected void LoginUser_LoginError(object sender, System.EventArgs e) {
        // Checks run in order and the first match sets the message: unknown user, then unapproved,
        // then locked out.
        System.Web.Security.MembershipUser user = System.Web.Security.Membership.GetUser(LoginUser.UserName);
        if (user == null) {
            // The username is typed by the user and shown on the page, so it is HTML-encoded.
            LoginUser.FailureText = "There is no user in the database with the username " + System.Web.HttpUtility.HtmlEncode(LoginUser.UserName);
            return;
        }
        if (!user.IsApproved) {
            LoginUser.FailureText = "Your account has not yet been approved by the site's administrators. Please try again later...";
            return;
        }
        if (user.IsLockedOut) {
            LoginUser.FailureText = "Your account has been locked out because of a maximum number of incorrect login attempts. You will NOT be able to login until you contact a site administrator and have your account unlocked.";
            return;
        }
        LoginUser.FailureText = string.Empty;
    }
    protected void LoginUser_LoggedIn(object sender, System.EventArgs e) {
        System.Web.Security.Membership.GetUser(LoginUser.UserName);
        // The rights content/Default.aspx reads: Admin for a user in the Admin role, where roles are configured.
        Session["UserRights"] = System.Web.Security.Roles.Enabled && System.Web.Security.Roles.IsUserInRole(LoginUser.UserName, "Admin") ? "Admin" : "User";
        // A non-local ReturnUrl is ignored, so the control's default destination stays in effect.
        if (Request.QueryString["ReturnUrl"] != null && IsLocalUrl(Request.QueryString["ReturnUrl"])) {
            LoginUser.DestinationPageUrl = Request.QueryString["ReturnUrl"];
        }
    }
    private static bool IsLocalUrl(string url) {
        if (string.IsNullOrEmpty(url)) {
            return false;
        }
        if (url[0] == '/') {
            // "/" and "/home" pass; "//host" and "/\host" fail, because a second slash or a
            // backslash can point to another host.
            return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
        }
        return url.Length > 1 && url[0] == '~' && url[1] == '/';
    }
}

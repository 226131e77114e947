/// <summary>
/// Code behind for the main application master
/// </summary>
public class SiteMaster : System.Web.UI.MasterPage {
    /// <summary>
    /// Each field must match a control ID in the master markup; ASP.NET binds them by name, so
    /// renaming one here or there leaves it null at run time.
    /// </summary>
    protected System.Web.UI.WebControls.ContentPlaceHolder HeadContent;
    protected System.Web.UI.WebControls.Image Image1;
    protected System.Web.UI.WebControls.LoginView HeadLoginView;
    protected System.Web.UI.WebControls.Menu NavigationMenu;
    protected System.Web.UI.WebControls.Image Image25;
    protected System.Web.UI.WebControls.ContentPlaceHolder LeftContent;
    protected System.Web.UI.WebControls.ContentPlaceHolder RightContent;
    protected System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    
    /// <summary>
    /// Accessor to the user's profile
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            // The cast throws InvalidCastException if the configured profile provider yields a
            // type other than DefaultProfile.
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    /// Accessor to the application instance of the current request
    /// </summary>
    protected ASP.global_asax ApplicationInstance {
        get {
            // This cast holds only while the application class is ASP.global_asax.
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    
	/// <summary>
	/// Log basic information about all loads of pages
	/// </summary>
    protected void Page_Load(object sender, System.EventArgs e) {
        // Runs on every page using this master, so each request writes one entry including the
        // full query string.
        Global.LogEntry.Write(string.Format("Loading {0}", this.Request.Url.AbsoluteUri.ToString()));
    }
}

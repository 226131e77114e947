using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

/// <summary>
/// Controls of content/mobile/x30/Default.aspx that the page code uses (bound by ID from the markup).
/// </summary>
public partial class MobileDevice30_Default
{
    protected Table tblMenu;
    protected HiddenField JSReturn;
    protected HiddenField JSCommand;
    protected HiddenField JSPlaylist;
    protected TextBox txtSearch;
    protected TextBox txtMessage;
    protected Label lblIsAutoUpdate;
    protected Label lblIsMediaMenu;
    protected Label lblDeviceName;
    protected Label lblSelectedDevice;
    protected Label btnMediaSort_Title;
    protected LinkButton btnMediaSort_Search;
    protected LinkButton btnMediaSort1;
    protected LinkButton btnMediaSort2;
    protected LinkButton btnMediaSort3;
    protected HtmlAnchor btnNavBack;
    protected ImageButton btnNavMessage;
    protected HtmlGenericControl contentArea;
    protected System.Web.UI.Timer UpdateTimer;
}

<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Title="Register" %>
<script runat="server">
    // After the account is made, the user logs in; the login page goes on to the ReturnUrl it was
    // given (when local) or to the site's start.
    protected void Page_Load(object sender, EventArgs e)
    {
        RegisterUser.ContinueDestinationPageUrl = "~/Account/Login.aspx?ReturnUrl=" + HttpUtility.UrlEncode(Request.QueryString["ReturnUrl"]);
    }
</script>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Create a New Account</h2>
    <asp:CreateUserWizard ID="RegisterUser" runat="server" LoginCreatedUser="false" />
</asp:Content>

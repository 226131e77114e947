<%@ Page Language="C#" MasterPageFile="~/Site.master" AutoEventWireup="true" Inherits="Account_Login" Title="Log In" %>
<asp:Content ID="BodyContent" ContentPlaceHolderID="MainContent" runat="server">
    <h2>Log In</h2>
    <p>Please enter your username and password.
        <asp:HyperLink ID="RegisterHyperLink" runat="server" EnableViewState="false">Register</asp:HyperLink> if you don't have an account.</p>
    <asp:Login ID="LoginUser" runat="server" EnableViewState="false"
        DestinationPageUrl="~/content/Default.aspx" OnLoginError="LoginUser_LoginError" OnLoggedIn="LoginUser_LoggedIn" />
</asp:Content>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="content_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ELSATRA Web Controller</title>
    <meta name="viewport" content="width=device-width, initial-scale=1.0" />
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="PageWidth" runat="server" />
        <asp:HiddenField ID="PageHeight" runat="server" />
        <asp:HiddenField ID="PlatType" runat="server" />
        <asp:HiddenField ID="PostPage" runat="server" />
        <asp:Label ID="lblMessage" runat="server" Text="Connecting to ELSATRA Server..." />
    </form>
    <script type="text/javascript">
        // The page works on postbacks: it posts the screen size and platform, then follows
        // PostPage: "0" post again, "-1" wait and post again, "10" registered, "-2" stop.
        var form = document.forms[0], state = document.getElementById('PostPage').value;
        document.getElementById('PageWidth').value = screen.width;
        document.getElementById('PageHeight').value = screen.height;
        document.getElementById('PlatType').value = /iPhone|iPad|iPod/.test(navigator.userAgent) ? 'iPx' : navigator.platform;
        if (state == '10')
            location.href = 'mobile/Default.aspx';
        else if (state == '' || state == '0')
            setTimeout(function () { form.submit(); }, state == '' ? 0 : 1000);
        else if (state == '-1')
            setTimeout(function () { form.submit(); }, 5000);
    </script>
</body>
</html>

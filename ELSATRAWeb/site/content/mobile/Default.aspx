<%@ Page Language="C#" AutoEventWireup="true" Inherits="content_mobile_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ELSATRA Web Controller</title>
</head>
<body>
    <form id="form1" runat="server"></form>
    <script type="text/javascript">
        // The page hands over to the controller on a postback.
        document.forms[0].submit();
    </script>
</body>
</html>

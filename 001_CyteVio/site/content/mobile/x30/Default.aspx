<%@ Page Language="C#" AutoEventWireup="true" Inherits="MobileDevice30_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ELSATRA Web Controller</title>
    <meta name="viewport" content="width=device-width, initial-scale=1.0" />
    <style type="text/css">
        ul { list-style: none; margin: 0; padding: 0; }
        li a { display: block; padding: 4px; border-bottom: 1px solid #ccc; color: inherit; text-decoration: none; }
        li a div, li h3, li p, li img { display: inline-block; vertical-align: middle; margin: 0 6px; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:Timer ID="UpdateTimer" runat="server" Interval="30000" OnTick="autoUpdate_Click" />
        <asp:HiddenField ID="JSCommand" runat="server" />
        <asp:HiddenField ID="JSReturn" runat="server" />
        <asp:HiddenField ID="JSPlaylist" runat="server" />
        <asp:Label ID="lblIsAutoUpdate" runat="server" Text="false" Style="display: none" />
        <asp:Label ID="lblIsMediaMenu" runat="server" Text="false" Style="display: none" />
        <div id="header">
            <a id="btnNavBack" runat="server" onserverclick="btnBack_Click">&lt; Back</a>
            <asp:Label ID="lblDeviceName" runat="server" />
            <asp:ImageButton ID="btnNavMessage" runat="server" ImageUrl="images/ELSATRA-Message-Icon-60x60.png" AlternateText="New message" OnClick="imgMessage_Click" />
            <a id="btnSelectDevice" runat="server" onserverclick="btnSelectDevice_Click"><asp:Label ID="lblSelectedDevice" runat="server" /></a>
        </div>
        <div id="mediaSort" style="display: none">
            <asp:Label ID="btnMediaSort_Title" runat="server" />
            <asp:LinkButton ID="btnMediaSort1" runat="server" OnClick="Media_Sort_Menu_Click" />
            <asp:LinkButton ID="btnMediaSort2" runat="server" OnClick="Media_Sort_Menu_Click" />
            <asp:LinkButton ID="btnMediaSort3" runat="server" OnClick="Media_Sort_Menu_Click" />
            <asp:TextBox ID="txtSearch" runat="server" Text="Search..." />
            <asp:LinkButton ID="btnMediaSort_Search" runat="server" OnClick="Media_Search_Click" />
        </div>
        <p id="message"></p>
        <div id="contentArea" runat="server"></div>
        <asp:Table ID="tblMenu" runat="server" />
        <div id="messaging" style="display: none">
            <asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" />
            <a id="btnSendText" runat="server" onserverclick="Text_Message_Click">Send</a>
        </div>
    </form>
    <script type="text/javascript">
        // The page code sends its commands as JSON (with ' for ") in JSCommand; what the page
        // script has to tell it goes back as JSON in JSReturn with the next postback.
        function $(id) { return document.getElementById(id); }
        var command = {};
        try { command = new Function('return ' + ($('JSCommand').value || '{}'))(); } catch (e) { }
        $('JSReturn').value = '';

        function setReturn(values) { $('JSReturn').value = JSON.stringify(values); }
        function animateMenu(link) {
            link.style.backgroundColor = '#ddd';
            setReturn({ ScrollPosition: String(window.pageYOffset) });
            return true;
        }
        function ShowItems(key) {
            var list = $('sub_' + key);
            list.style.display = list.style.display == 'none' ? 'block' : 'none';
        }
        function btnMediaSort_Search_click() {
            var box = $('txtSearch');
            if (box.value == '' || box.value == 'Search...') { box.value = ''; box.focus(); return false; }
            return true;
        }
        function RenamePop() {
            var name = prompt('New name of the playlist:');
            if (!name) return false;
            setReturn({ Rename: name });
            return true;
        }
        function DeletePop() { return confirm('Delete this playlist?'); }
        function urlNavigate(url) { window.open(url); }
        function ShowImagePlayer(url) { window.open(url); }

        if (command.Redirect) location.href = command.Redirect;
        $('message').innerText = [command.ErrMsg, command.Popup].filter(Boolean).join('\n');
        if (command.ShareUrl) prompt('Link to the shared playlist:', command.ShareUrl);
        if (command.ShowMediaSort == 'True') {
            $('mediaSort').style.display = 'block';
            ['btnMediaSort1', 'btnMediaSort2', 'btnMediaSort3'].forEach(function (id) {
                if ($(id).innerText == '') $(id).style.display = 'none';
            });
        }
        if (command.ShowMessaging == 'True' || command.ShowMessaging == 'Reset') $('messaging').style.display = 'block';
        if (command.ScrollTop == 'True') window.scrollTo(0, 0);
        else if (command.LastPosition) window.scrollTo(0, Number(command.LastPosition));
    </script>
</body>
</html>

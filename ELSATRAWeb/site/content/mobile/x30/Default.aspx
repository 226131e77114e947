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
        <div id="remotePad" style="display: none">
            <asp:ImageMap ID="ButtonControlInterface" runat="server" ImageUrl="images/ELSATRA-Remote-Pad-240x320.png" Width="240" Height="320"
                AlternateText="Remote control" HotSpotMode="PostBack" OnClick="Remote_Button_Click">
                <asp:RectangleHotSpot PostBackValue="BACK" AlternateText="Back" Left="0" Top="0" Right="80" Bottom="40" />
                <asp:RectangleHotSpot PostBackValue="UP" AlternateText="Up" Left="80" Top="0" Right="160" Bottom="40" />
                <asp:RectangleHotSpot PostBackValue="HOME" AlternateText="Home" Left="160" Top="0" Right="240" Bottom="40" />
                <asp:RectangleHotSpot PostBackValue="LEFT" AlternateText="Left" Left="0" Top="40" Right="80" Bottom="80" />
                <asp:RectangleHotSpot PostBackValue="ENTER" AlternateText="OK" Left="80" Top="40" Right="160" Bottom="80" />
                <asp:RectangleHotSpot PostBackValue="RIGHT" AlternateText="Right" Left="160" Top="40" Right="240" Bottom="80" />
                <asp:RectangleHotSpot PostBackValue="PAGE_UP" AlternateText="Pg Up" Left="0" Top="80" Right="80" Bottom="120" />
                <asp:RectangleHotSpot PostBackValue="DOWN" AlternateText="Down" Left="80" Top="80" Right="160" Bottom="120" />
                <asp:RectangleHotSpot PostBackValue="PAGE_DOWN" AlternateText="Pg Dn" Left="160" Top="80" Right="240" Bottom="120" />
                <asp:RectangleHotSpot PostBackValue="VOL_UP" AlternateText="Vol +" Left="0" Top="120" Right="80" Bottom="160" />
                <asp:RectangleHotSpot PostBackValue="ELSATRA" AlternateText="ELSATRA" Left="80" Top="120" Right="160" Bottom="160" />
                <asp:RectangleHotSpot PostBackValue="CH_UP" AlternateText="Ch +" Left="160" Top="120" Right="240" Bottom="160" />
                <asp:RectangleHotSpot PostBackValue="VOL_DOWN" AlternateText="Vol -" Left="0" Top="160" Right="80" Bottom="200" />
                <asp:RectangleHotSpot PostBackValue="SELECT" AlternateText="Select" Left="80" Top="160" Right="160" Bottom="200" />
                <asp:RectangleHotSpot PostBackValue="CH_DOWN" AlternateText="Ch -" Left="160" Top="160" Right="240" Bottom="200" />
                <asp:RectangleHotSpot PostBackValue="REWIND" AlternateText="Rew" Left="0" Top="200" Right="80" Bottom="240" />
                <asp:RectangleHotSpot PostBackValue="PLAY" AlternateText="Play" Left="80" Top="200" Right="160" Bottom="240" />
                <asp:RectangleHotSpot PostBackValue="FAST_FORWARD" AlternateText="FF" Left="160" Top="200" Right="240" Bottom="240" />
                <asp:RectangleHotSpot PostBackValue="SKIP_REWIND" AlternateText="|<<" Left="0" Top="240" Right="80" Bottom="280" />
                <asp:RectangleHotSpot PostBackValue="PAUSE" AlternateText="Pause" Left="80" Top="240" Right="160" Bottom="280" />
                <asp:RectangleHotSpot PostBackValue="SKIP_FORWARD" AlternateText=">>|" Left="160" Top="240" Right="240" Bottom="280" />
                <asp:RectangleHotSpot PostBackValue="STOP" AlternateText="Stop" Left="80" Top="280" Right="160" Bottom="320" />
            </asp:ImageMap>
        </div>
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
        // The remote pad stays up across postbacks (its own keys too) until the page hides it.
        if (command.bToggleRemoteControlPad) sessionStorage.remotePad = command.bToggleRemoteControlPad;
        if (sessionStorage.remotePad == 'True') $('remotePad').style.display = 'block';
        if (command.ScrollTop == 'True') window.scrollTo(0, 0);
        else if (command.LastPosition) window.scrollTo(0, Number(command.LastPosition));
    </script>
    <script type="text/javascript" src="player.js"></script>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="content_mobile_2_0_PlayMedia"
    EnableSessionState="True" %>

<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Threading" %>
<% Response.Cache.SetExpires(DateTime.UtcNow.AddDays(-1)); %>
<% Response.Cache.SetCacheability(HttpCacheability.NoCache); %>
<% Response.Cache.SetNoStore(); %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>-*- Flexinet Media Stream -*-</title>
    <link rel="shortcut icon" href="../../images/ms_flexinet_favicon.ico" />
    <!-- VideoJS Stylesheets -->
    <link href="../../vjs/video-js.css" rel="stylesheet" type="text/css" />
    <link href="flexinet_mobile20.css" rel="stylesheet" type="text/css" />
    <!-- VideoJS Resources -->
    <script type="text/javascript" src="../../vjs/video.js"></script>
    <script type="text/javascript" src="mplayer.js"></script>
    <script type="text/javascript" src="../../js/jquery.js"></script>
    <script type="text/javascript" src="../../js/mbascript.js"></script>
    <script type="text/javascript" src="mplayer.js"></script>
    <script type="text/javascript" src='play_media.js'></script>
</head>
<body id="Body1" runat="server">
    <form id="form1" runat="server">
       <div class="header">
            <div class="branding">
                <h5><asp:Label ID="lblDeviceName" runat="server" Text=""></asp:Label></h5>
            </div>
        </div>

        <div class="navbar-flexinet">
            <div class="navbar-inner-flexinet">
                <asp:ImageButton ID="imgBack" runat="server" CausesValidation="False" ImageAlign="Middle"
                    ImageUrl="~/images/mb/arrow_left.png" ToolTip="Back" onclick="imgBack_Click" />
            </div>
        </div>
         <div class="content-background"  edge="true">
             <asp:HiddenField ID="domVideoPath" runat="server" />
             <asp:HiddenField ID="domImagePath" runat="server" />
            <div class="video-player-container">
                <div class="video-js-container">
                    <div class="size-container" id="jsmediaplayer" runat="server">
                        <noscript>This browser does not support HTML5 video.</noscript>
                    </div>
                </div>
            </div>
        </div>
    </form>
    <script type="text/javascript">
        //Pass ids to JS file (after the form, which holds them)
        window.videoPath = document.getElementById('<%= domVideoPath.ClientID %>').value;
        // The player: an HTML5 video of the stream, with the cover art as its poster
        var video = document.createElement('video');
        video.src = window.videoPath;
        video.poster = document.getElementById('<%= domImagePath.ClientID %>').value;
        video.controls = video.autoplay = video.muted = true;
        document.getElementById('<%= jsmediaplayer.ClientID %>').appendChild(video);
    </script>
</body>
</html>

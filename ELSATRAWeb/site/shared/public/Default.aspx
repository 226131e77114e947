<%@ Page Language="C#" AutoEventWireup="true" Inherits="shared_public_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ELSATRA Shared Playlist</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HiddenField ID="JSPlaylist" runat="server" />
    </form>
    <ol id="playlist"></ol>
    <audio id="player" controls="controls"></audio>
    <script type="text/javascript">
        // JSPlaylist: the playlist's items as JSON (' for "): title, poster, itemnum and the media
        // link under its file type. A click plays an item; the next one follows.
        var items = new Function('return ' + (document.getElementById('JSPlaylist').value || '[]'))();
        var player = document.getElementById('player');
        function play(i) {
            var item = items[i];
            for (var key in item)
                if (key != 'title' && key != 'poster' && key != 'itemnum') player.src = item[key];
            player.setAttribute('data-item', i);
            player.play();
        }
        player.onended = function () {
            var next = Number(player.getAttribute('data-item')) + 1;
            if (next < items.length) play(next);
        };
        items.forEach(function (item, i) {
            var li = document.createElement('li');
            var img = document.createElement('img');
            img.src = item.poster;
            img.height = 40;
            img.onerror = function () { img.style.display = 'none'; };
            var a = document.createElement('a');
            a.href = 'javascript:void(0)';
            a.innerText = item.title;
            a.onclick = function () { play(i); };
            li.appendChild(img);
            li.appendChild(a);
            document.getElementById('playlist').appendChild(li);
        });
    </script>
</body>
</html>

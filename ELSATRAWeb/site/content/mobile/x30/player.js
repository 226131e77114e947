// The controller page's media player. When the page code sends jp_Load, it plays the items of
// JSPlaylist (title, itemnum and the media link under its file type), one after the other: songs in
// an audio player, videos (jp_MediaType MOVIE, VIDEO, RECORDED_TV) in a video player of VideoWidth.
(function () {
    var command = {};
    try { command = new Function('return ' + (document.getElementById('JSCommand').value || '{}'))(); } catch (e) { }
    var items = [];
    try { items = new Function('return ' + (document.getElementById('JSPlaylist').value || '[]'))(); } catch (e) { }
    if (!command.jp_Load || items.length == 0)
        return;

    var box = document.createElement('div');
    var status = document.createElement('p');
    var player = document.createElement(command.jp_MediaType == 'MUSIC' ? 'audio' : 'video');
    player.id = 'mediaPlayer';
    player.controls = player.autoplay = true;
    if (command.VideoWidth) player.width = Number(command.VideoWidth);
    var current = 0;
    function play(i) {
        current = i;
        for (var key in items[i])
            if (key != 'title' && key != 'itemnum' && key != 'poster') player.src = items[i][key];
        status.innerText = 'Loading: ' + items[i].title;
    }
    player.onplaying = function () { status.innerText = 'Playing: ' + items[current].title; };
    player.onended = function () { if (current + 1 < items.length) play(current + 1); };
    box.appendChild(status);
    box.appendChild(player);
    document.body.insertBefore(box, document.body.firstChild);
    play(0);
})();

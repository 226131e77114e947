#!/bin/bash
# Serves the ELSATRA web site (site/, with bin/ELSATRAWeb.dll from `dotnet build`) through nginx and
# fastcgi-mono-server4 on a loopback address. Usage: serve.sh [address:port]  (default 127.0.0.1:8080);
# fastcgi listens on the next port.
# Runs in the foreground; Ctrl-C (or SIGTERM) stops both servers.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
listen=${1:-127.0.0.1:8080}
fcgi=${listen%:*}:$(( ${listen##*:} + 1 ))
site=${ELSATRA_SITE:-$here/site}
run=$(mktemp -d /tmp/elsatra-web.XXXXXX)
mkdir -p "$run/logs" "$run/tmp"
cat > "$run/nginx.conf" <<CONF
daemon off; worker_processes 1;
pid $run/nginx.pid; error_log $run/logs/error.log;
events { worker_connections 64; }
http {
  access_log $run/logs/access.log;
  client_body_temp_path $run/tmp; fastcgi_temp_path $run/tmp; proxy_temp_path $run/tmp;
  uwsgi_temp_path $run/tmp; scgi_temp_path $run/tmp;
  fastcgi_buffering off; fastcgi_read_timeout 600s;
  # Post bodies (page view state) stay in memory: the workers may not write to this root-only run folder
  client_body_buffer_size 1m;
  server {
    listen $listen;
    root $site;
    location / {
      index Default.aspx; fastcgi_index Default.aspx;
      fastcgi_pass $fcgi;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
    }
    # The playlist files the pages hand to the player (~/playlists), from the site's data folder
    location /playlists/ { alias "/usr/share/ELSATRA/ELSATRA Web Server/playlists/"; }
  }
}
CONF
cd "$run"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:$fcgi > "$run/logs/fastcgi.log" 2>&1 & fpid=$!
nginx -c "$run/nginx.conf" -p "$run" & npid=$!
trap 'kill $npid $fpid 2>/dev/null; wait; [ -n "${ELSATRA_KEEP_LOGS:-}" ] || rm -rf "$run"' EXIT INT TERM
echo "ELSATRA web site: http://$listen/ (logs in $run/logs)"
wait

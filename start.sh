#!/usr/bin/env bash
# Starts TORSATRA: builds the web application, creates the databases in App_Data from the scripts
# when they are missing, and serves it with fastcgi-mono-server4 behind nginx on 127.0.0.1.
# Settings: TORSATRA_PORT (default 8080), TORSATRA_FASTCGI_PORT (default 9000), TORSATRA_DATA (the
# databases' folder, default TORSATRA.Web/App_Data). Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
port="${TORSATRA_PORT:-8080}"
fastcgi_port="${TORSATRA_FASTCGI_PORT:-9000}"
web="$root/TORSATRA.Web"

dotnet build "$web/TORSATRA.Web.csproj" -nologo -v q
export TORSATRA_DATA="${TORSATRA_DATA:-$web/App_Data}"
mkdir -p "$TORSATRA_DATA"
for name in TORSATRAMaster TORSATRATenant; do
    if [ ! -f "$TORSATRA_DATA/$name.db" ]; then
        sqlite3 "$TORSATRA_DATA/$name.db" < "$root/TORSATRA.Entity/$name/$name.sql"
    fi
done

run=$(mktemp -d)
# Its own temp folder, so Mono's ASP.NET compilations are not shared with another copy on this machine.
export TMPDIR="$run"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:$fastcgi_port;
        }
    }
}
CONF

pids=()
stop() {
    trap - INT TERM EXIT
    kill "${pids[@]}" 2>/dev/null || true
    wait 2>/dev/null || true
    rm -rf "$run"
}
trap stop INT TERM EXIT
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:"$fastcgi_port" /loglevels=Standard &
pids+=($!)
nginx -c "$run/nginx.conf" -g "daemon off;" &
pids+=($!)
echo "TORSATRA is served at http://127.0.0.1:$port/"
wait -n

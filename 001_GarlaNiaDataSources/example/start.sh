#!/usr/bin/env bash
# Starts the EntityDAODataSource example on http://127.0.0.1:${PORT:-8081}/ : builds it if needed,
# creates its SQLite database App_Data/Example.db from Example.sql if missing, then starts
# fastcgi-mono-server4 and nginx in front. Runtime state (logs, pids, nginx.conf) goes in
# run/example at the repo root, with the URL in run/example/url. stop.sh stops it.
set -euo pipefail
cd "$(dirname "$0")"
web=$PWD
run=$(cd ../.. && pwd)/run/example
port=${PORT:-8081}
bash stop.sh
mkdir -p "$run/tmp" App_Data
[ -f bin/GarlaNia.DataSources.Example.dll ] || dotnet build GarlaNia.DataSources.Example.csproj
[ -f App_Data/Example.db ] || sqlite3 App_Data/Example.db < Example.sql

fastcgi-mono-server4 /applications=/:"$web"/ /socket=tcp:127.0.0.1:9081 /logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    scgi_temp_path $run/tmp/scgi;
    uwsgi_temp_path $run/tmp/uwsgi;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location = / { rewrite ^ /Default.aspx last; }
        location / {
            fastcgi_pass 127.0.0.1:9081;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -g "daemon on;"
echo "http://127.0.0.1:$port/" >"$run/url"

# The first request compiles the page; wait for it.
for i in $(seq 1 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/" && { echo "The example is up: http://127.0.0.1:$port/"; exit 0; }
    sleep 1
done
echo "The example did not start; see $run" >&2
exit 1

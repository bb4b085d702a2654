#!/usr/bin/env bash
# Starts the RanchBuddy.Web site on http://127.0.0.1:${PORT:-8080}/ : builds it, creates its
# SQLite database from App_Data/RanchBuddy.sql if missing or older, installs jQuery and jqModal (npm) into
# src/Scripts, then starts the mail server (postfix's smtp-sink on 127.0.0.1:2525, as Web.config's
# mailSettings say; each mail becomes a file in run/site/mail), fastcgi-mono-server4 and nginx in front.
# Runtime state (mails, logs, pids, nginx.conf) goes in run/site at the repo root. stop.sh stops it all.
set -euo pipefail
cd "$(dirname "$0")"
web=$PWD/src
run=$(cd .. && pwd)/run/site
port=${PORT:-8080}
bash stop.sh
mkdir -p "$run/mail" "$run/tmp"
dotnet build -nologo -v q src/RanchBuddy.Web.csproj
[ -f node_modules/jqmodal/jqModal.js ] || npm install --no-audit --no-fund
mkdir -p src/Scripts
cp node_modules/jquery/dist/jquery.min.js node_modules/jqmodal/jqModal.js node_modules/jqmodal/examples/jqModal.css src/Scripts/
# A database older than the .sql file is made anew (its accounts go).
[ src/App_Data/RanchBuddy.db -nt src/App_Data/RanchBuddy.sql ] || { rm -f src/App_Data/RanchBuddy.db; sqlite3 src/App_Data/RanchBuddy.db < src/App_Data/RanchBuddy.sql; }

# Run as root, smtp-sink and nginx's workers stay root, so that they reach a checkout that only root can.
user=""
[ "$(id -u)" = 0 ] && user="root"
smtp-sink ${user:+-u $user} -d "$run/mail/%Y%m%d%H%M%S." 127.0.0.1:2525 10 >"$run/smtp-sink.log" 2>&1 &
echo $! >"$run/smtp-sink.pid"
fastcgi-mono-server4 /applications=/:"$web"/ /socket=tcp:127.0.0.1:9080 /logfile="$run/fastcgi.log" >"$run/fastcgi.out" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
${user:+user $user;}
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    include /etc/nginx/mime.types;
    access_log $run/nginx-access.log;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    scgi_temp_path $run/tmp/scgi;
    uwsgi_temp_path $run/tmp/uwsgi;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location /App_Themes/ { }
        location /app_themes/ { alias $web/App_Themes/; }
        location /Scripts/ { }
        location /App_Data/ { return 404; }
        location = / { rewrite ^ /Default.aspx last; }
        # The help dialogs load /home/help (Services/Extensions.cs); the views are in Views/Home.
        location /home/ { rewrite ^/home/(.*)$ /Home/\$1 last; }
        location / {
            fastcgi_pass 127.0.0.1:9080;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$run/nginx.conf" -g "daemon on;"
echo "http://127.0.0.1:$port/" >"$run/url"

# The first request compiles the site's pages; wait for the home page.
for i in $(seq 1 120); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/" && { echo "RanchBuddy.Web is up: http://127.0.0.1:$port/"; exit 0; }
    sleep 1
done
echo "RanchBuddy.Web did not start; see $run" >&2
exit 1

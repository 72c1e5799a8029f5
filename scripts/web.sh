#!/bin/bash
# Starts or stops the web client: fastcgi-mono-server4 on 127.0.0.1:9000 serving src/IXREMEX.WebClient,
# behind nginx on 127.0.0.1:8080 (static /node_modules/ served by nginx). Build the site first.
# Config, pids and logs go to run/web/ (fastcgi.log holds the site's errors).
#   scripts/web.sh start|stop
set -euo pipefail
cd "$(dirname "$0")/.."
site="$PWD/src/IXREMEX.WebClient"
run="$PWD/run/web"
. scripts/ports.sh

stop() {
  for name in nginx fastcgi; do
    if [ -f "$run/$name.pid" ]; then
      kill "$(cat "$run/$name.pid")" 2>/dev/null || true
      rm -f "$run/$name.pid"
    fi
  done
}

start() {
  if port_open 8080 || port_open 9000; then
    echo "web.sh: port 8080 or 9000 is taken (already started?)" >&2
    exit 1
  fi
  mkdir -p "$run"
  conf="$(dirname "$(nginx -V 2>&1 | grep -o -- '--conf-path=[^ ]*' | cut -d= -f2)")"
  cat > "$run/nginx.conf" <<EOF
worker_processes 1;
pid nginx.pid;
error_log nginx-error.log;
events { worker_connections 256; }
http {
  include $conf/mime.types;
  access_log nginx-access.log;
  client_body_temp_path temp/body;
  fastcgi_temp_path temp/fastcgi;
  proxy_temp_path temp/proxy;
  scgi_temp_path temp/scgi;
  uwsgi_temp_path temp/uwsgi;
  server {
    listen 127.0.0.1:8080;
    root $site;
    location /node_modules/ { }
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include $conf/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_read_timeout 300s;
    }
  }
}
EOF
  mkdir -p "$run/temp"
  nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 < /dev/null &
  echo $! > "$run/fastcgi.pid"
  nginx -p "$run" -c "$run/nginx.conf"
  wait_ports 9000 8080 && { echo "web client: http://127.0.0.1:8080/"; exit 0; }
  echo "web.sh: the web client did not start, see $run" >&2
  stop
  exit 1
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  *) echo "usage: scripts/web.sh start|stop" >&2; exit 2 ;;
esac

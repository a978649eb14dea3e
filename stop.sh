#!/usr/bin/env bash
# Stops what start.sh started.
cd "$(dirname "$0")"
run=$(pwd)/run
[ -f "$run/nginx/nginx.pid" ] && nginx -c "$run/nginx/nginx.conf" -p "$run/nginx" -s stop
for name in webapp centraladmin pdp; do
  [ -f "$run/$name.pid" ] && kill "$(cat "$run/$name.pid")" 2>/dev/null; rm -f "$run/$name.pid"
done
bash stubs/directory/stop.sh "$run/directory"
echo "Stopped"

#!/usr/bin/env bash
# Stops what start.sh started: nginx, fastcgi-mono-server4 and smtp-sink, by the pids in run/site.
cd "$(dirname "$0")/.."
for p in nginx fastcgi smtp-sink; do
    f=run/site/$p.pid
    [ -f "$f" ] || continue
    pid=$(cat "$f")
    kill "$pid" 2>/dev/null
    for i in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
    rm -f "$f"
done
true

#!/usr/bin/env bash
# Stops what start.sh started: nginx and fastcgi-mono-server4, by the pids in run/example.
cd "$(dirname "$0")/../.."
for p in nginx fastcgi; do
    f=run/example/$p.pid
    [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null
    rm -f "$f"
done
true

#!/usr/bin/env bash
# Starts the web service stand-in on a free loopback port, waits for it, then the player with
# http_proxy pointing at it. Type native messages and @ device lines (see README) on stdin.
set -e
cd "$(dirname "$0")"
dotnet build stubs/ContentServer/ContentServer.csproj -v q -nologo >&2
dotnet build player/Player.csproj -v q -nologo >&2
log=$(mktemp)
dotnet stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll > "$log" 2>&2 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
for i in $(seq 1 200); do
    url=$(grep -o 'http://127.0.0.1:[0-9]*' "$log" | head -1) && [ -n "$url" ] && break
    sleep 0.1
done
[ -n "$url" ] || { echo "web service stand-in did not start" >&2; exit 1; }
export UNITY_PERSISTENT_DATA_PATH="${UNITY_PERSISTENT_DATA_PATH:-$PWD/data}"
http_proxy="$url" dotnet player/bin/Debug/net10.0/Player.dll

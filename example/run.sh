#!/usr/bin/env bash
# Starts the application server stand-in on 127.0.0.1:PORT, waits until it listens, runs the
# example against it, prints what the stand-in logged and stops it.
# Usage: bash example/run.sh PORT USER PASSWORD
set -eu
cd "$(dirname "$0")/.."
dotnet build -v q -nologo stubs/AppServer >/dev/null
dotnet build -v q -nologo example >/dev/null
log=$(mktemp)
dotnet stubs/AppServer/bin/Debug/net10.0/AppServer.dll "$1" >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true; sed "s/^/stand-in: /" "$log"; rm -f "$log"' EXIT
until grep -q listening "$log"; do kill -0 $server; sleep 0.2; done
dotnet example/bin/Debug/net10.0/Example.dll localhost "$1" "$2" "$3"

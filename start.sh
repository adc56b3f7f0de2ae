#!/usr/bin/env bash
# Starts the stand-in records server and the app in the stand-in phone host; commands are read
# from standard input. Settings: PORT (default 5080), STORAGE (default ./phone-storage),
# SERVER_DATA (default ./server-data).
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5080}"
dotnet build stubs/Server -v q -nologo >&2
dotnet build stubs/Host -v q -nologo >&2
dotnet stubs/Server/bin/Debug/net10.0/CaldaNo.Server.dll --port "$PORT" --data "${SERVER_DATA:-server-data}" >&2 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null' EXIT
until curl -sf "http://127.0.0.1:$PORT/projects/roadkill/configuration" >/dev/null; do sleep 0.3; done
dotnet stubs/Host/bin/Debug/net10.0/CaldaNo.Host.dll --server "http://127.0.0.1:$PORT" --storage "${STORAGE:-phone-storage}"

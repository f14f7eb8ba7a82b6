#!/usr/bin/env bash
# Starts the API stand-in on loopback and the app's platform head on the console screen.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build LeadershipOIApp.sln -nologo -v q >/dev/null
export PELSARA_API_URL="${PELSARA_API_URL:-http://127.0.0.1:5080}"
export PELSARA_API_DATA="${PELSARA_API_DATA:-$PWD/.apidata}"
export XDG_DATA_HOME="${XDG_DATA_HOME:-$PWD/.appdata}"
export STANDIN_ACCOUNT="${STANDIN_ACCOUNT-jane.doe@pelsara.com}"
mkdir -p "$PELSARA_API_DATA" "$XDG_DATA_HOME"
dotnet stubs/PelsaraApi/bin/Debug/net10.0/PelsaraApi.dll --urls "$PELSARA_API_URL" > "$PELSARA_API_DATA/server.log" 2>&1 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
for _ in $(seq 50); do curl -s -o /dev/null "$PELSARA_API_URL/api/Settings/AppMinVersion/Linux" && break; sleep 0.2; done
dotnet LeadershipOIApp/Linux/bin/Debug/net10.0/LeadershipOIApp.Linux.dll "$@"

#!/usr/bin/env bash
# The start: the server replacement and the app's host, with the setting that points the app at
# it. The device's data folder (.device/) survives a restart, so a signed-in user stays signed in.
set -euo pipefail
cd "$(dirname "$0")/../.."
export LANDEDOR_BASE_URL=https://localhost/
export LANDEDOR_DATA_DIR="$PWD/.device"
export SSL_CERT_FILE="$LANDEDOR_DATA_DIR/landedor-server.pem"
mkdir -p "$LANDEDOR_DATA_DIR"
dotnet build stubs/LandedorServer -nologo -v q > /dev/null
dotnet build examples/DroidHost -nologo -v q > /dev/null
dotnet stubs/LandedorServer/bin/Debug/net10.0/LandedorServer.dll > "$LANDEDOR_DATA_DIR/server.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/443) 2> /dev/null; do sleep 0.2; done
dotnet examples/DroidHost/bin/Debug/net10.0/DroidHost.dll

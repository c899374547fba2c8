#!/usr/bin/env bash
# Starts the API stand-in and the stand-in phone together on this machine, the phone signed in
# with the seed user's token (USER_TOKEN= leaves it signed out). Commands are read from stdin.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-5080}
dotnet build DalraVia.slnx -nologo -v q >&2
dotnet stubs/ShopApi/bin/Debug/net10.0/ShopApi.dll "$port" &
api=$!
trap 'kill $api' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
API_BASE_URL="http://127.0.0.1:$port" USER_TOKEN="${USER_TOKEN-demo-token-123}" \
  dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll

#!/usr/bin/env bash
# Starts LanleTo as README.md says: builds it and the gateway stand-in, starts the stand-in in the
# background on GATEWAY_PORT (8642) and the program with a display (where DISPLAY is not set,
# Xvfb :99 with matchbox-window-manager), MONO_IOMAP=all, LANG and http_proxy pointing at the
# stand-in.
set -e
cd "$(dirname "$0")"
PORT=${GATEWAY_PORT:-8642}
dotnet build -nologo -v q 001_LanleTo/LanleTo.csproj
dotnet build -nologo -v q stubs/Gateway/Gateway.csproj
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 480x640x24 >/dev/null 2>&1 &
  export DISPLAY=:99
  sleep 1
  if command -v matchbox-window-manager >/dev/null; then matchbox-window-manager >/dev/null 2>&1 & fi
fi
mono stubs/Gateway/bin/Debug/net48/Gateway.exe "$PORT" stubs/Gateway/bin/Debug/net48/gateway.xml outbox.txt &
trap "kill $!" EXIT
export LANLETO_CONTACTS=${LANLETO_CONTACTS:-$PWD/stubs/contacts.txt}
MONO_IOMAP=all LANG=${LANG:-en_US.UTF-8} http_proxy=http://127.0.0.1:$PORT mono 001_LanleTo/bin/Debug/net48/LanleTo.exe

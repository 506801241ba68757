#!/bin/bash
# Starts the program (calraTia.exe, Program.Main) against the Responser stand-in: builds if needed,
# starts the stand-in on port 49207, runs the program under Mono with the stand-in as its HTTP
# proxy (so the fixed configuration address reaches it), then stops the stand-in.
cd "$(dirname "$0")"
command -v mono >/dev/null || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil || exit 1; }
EXE=calraTia/bin/Release/net48/calraTia.exe
RESPONSER=stubs/Responser/bin/Release/net48/Responser.exe
if [ ! -f "$EXE" ] || [ ! -f "$RESPONSER" ] || [ -n "$(find calraTia stubs -newer "$EXE" -type f ! -path '*/bin/*' ! -path '*/obj/*' | head -1)" ]; then
    dotnet build calraTia.sln -c Release >/dev/null || { echo "Build failed" >&2; exit 1; }
fi
TEMP="$(mktemp -d)"
mono "$RESPONSER" >/dev/null &
SERVER=$!
trap 'kill $SERVER 2>/dev/null; rm -rf "$TEMP"' EXIT
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/49207) 2>/dev/null && break; sleep 0.2; done
# Program.Main waits for Enter at the end; the echo gives it one.
echo | MONO_IOMAP=all TEMP="$TEMP" http_proxy=http://127.0.0.1:49207 mono "$EXE"

#!/usr/bin/env bash
# Starts iAutoArtwork here with the stand-ins of stubs/: builds if needed, copies the sample
# library to stubs/run/ (once; delete that folder to start again from the sample), starts the stub
# server for the vendor's service and the web image search, and runs the program under Mono (under
# xvfb-run when there is no DISPLAY). The stub server stops when the program exits.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
exe=$root/src/iAutoArtwork/bin/Debug/net48/iAutoArtwork.exe
[ -f "$exe" ] || dotnet build "$root/iAutoArtwork.slnx"
run=$root/stubs/run
[ -d "$run" ] || cp -r "$root/stubs/sample" "$run"
port=${STUB_PORT:-8089}
mono "$root/stubs/StubServer/bin/Debug/net48/StubServer.exe" "$port" "$run/service" "$run/web" &
server=$!
trap 'kill $server' EXIT
sleep 1
export ITUNES_LIBRARY=$run/library.txt
export ALBUMART_COVERS=$run/covers
export IAUTOARTWORK_BASEURL="http://127.0.0.1:$port/dbConn/{0}.aspx?"
export http_proxy=http://127.0.0.1:$port/
export no_proxy=
export BROWSER_LOG=$run/browser.log
export MONO_REGISTRY_PATH=$run/registry
export PATH=$root/stubs:$PATH
if [ -n "${DISPLAY:-}" ]; then
  mono "$exe"
else
  xvfb-run -a mono "$exe"
fi

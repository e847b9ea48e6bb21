#!/usr/bin/env bash
# Builds the program and starts it; the stand-in oscilloscope (stubs/ScopeSim) is started first
# when nothing answers on its port (127.0.0.1:5025).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TestHarness.sln >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/5025) 2>/dev/null; then
    mono stubs/ScopeSim/bin/Debug/net48/ScopeSim.exe 5025 &
    sleep 1
fi
exec mono bin/Debug/net48/TestHarness.exe "$@"

#!/usr/bin/env bash
# Builds the program and starts it; the stand-in oscilloscope (stubs/ScopeSim) is started first
# when nothing answers on its port (127.0.0.1:5025). The install folder is the one of the scope's test
# list (bin/Debug/net48/scope) unless TESTHARNESS_INSTALL_DIR names another, such as the program's own
# folder with the DDR plug-in.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TestHarness.sln >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/5025) 2>/dev/null; then
    mono stubs/ScopeSim/bin/Debug/net48/ScopeSim.exe 5025 &
    sleep 1
fi
export TESTHARNESS_INSTALL_DIR="${TESTHARNESS_INSTALL_DIR:-$PWD/bin/Debug/net48/scope}"
exec mono bin/Debug/net48/TestHarness.exe "$@"

#!/usr/bin/env bash
# Builds everything and runs the tests (the serial tests need the pty shim preloaded).
set -euo pipefail
cd "$(dirname "$0")"
if [ -f stubs/Robot/ptyshim.c ]; then
  gcc -shared -fPIC -o stubs/Robot/ptyshim.so stubs/Robot/ptyshim.c -ldl
  export LD_PRELOAD="$PWD/stubs/Robot/ptyshim.so"
fi
dotnet test MotionEditor.slnx "$@"

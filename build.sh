#!/usr/bin/env bash
# Builds every part; "./build.sh test" also runs all tests under Mono inside Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MelmeBex.sln -nologo -v q
case "${1:-}" in
  test)
    runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
    cd tests/bin/Debug/net48
    xvfb-run -a -n $((100 + RANDOM % 5000)) mono "$runner" Tests.dll -noshadow
    ;;
  data)
    mono examples/Data/bin/Debug/net48/DataExample.exe "${@:2}"
    ;;
  controls)
    run=(mono examples/Controls/bin/Debug/net48/ControlsExample.exe "${@:2}")
    if [ -n "${DISPLAY:-}" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
    ;;
esac

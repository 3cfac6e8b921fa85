#!/bin/sh
# Builds everything and runs the tests under Mono (with a virtual display where there is none).
cd "$(dirname "$0")/.."
dotnet build DocumentCapture.sln || exit 1
# The runner runs from beside the program, where the program looks for its data files (Application.ExecutablePath).
cp "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"xunit.runner.console/2.9.3/tools/net48/xunit.* bin/Debug/
runner=bin/Debug/xunit.console.exe
export MONO_IOMAP=all
# The program keeps its settings under the XDG config folder: the tests get a fresh one.
export XDG_CONFIG_HOME="$(mktemp -d)"
results="$XDG_CONFIG_HOME/results.xml"
display=""
[ -z "$DISPLAY" ] && display="xvfb-run -a -s \"-screen 0 1280x1024x24\""
eval $display mono "\"$runner\"" bin/Debug/DocumentCapture.Tests.dll -noappdomain -parallel none -xml "\"$results\"" "$@"
rc=$?
# A plain closing line: N passed, N failed.
[ -f "$results" ] && sed -n 's/.*<assembly [^>]* passed="\([0-9]*\)" failed="\([0-9]*\)" skipped="\([0-9]*\)".*/\1 passed, \2 failed, \3 skipped/p' "$results"
exit $rc

#!/usr/bin/env bash
# Builds everything and runs all tests under mono; ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build BIMReview.sln -c Debug -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
xml=$(mktemp)
cmd=(mono "$runner" bin/BIMReview.Tests.dll -noshadow -parallel none -xml "$xml")
if [ -n "${DISPLAY:-}" ]; then "${cmd[@]}"; else xvfb-run -a -s "-screen 0 1280x1024x24" "${cmd[@]}"; fi
rc=$?
passed=$(grep -o 'passed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$xml" | head -1 | tr -dc 0-9)
passed=${passed:-0}; failed=${failed:-0}
[ "$rc" -ne 0 ] && [ "$failed" -eq 0 ] && failed=1
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]

#!/usr/bin/env bash
# Builds the whole suite and runs the tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build GalroTix.sln -nologo -v q || { echo "build failed"; exit 1; }
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
timeout 1800 mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow -parallel none "$@" 2>&1 | tee /tmp/xunit-$$.log
status=${PIPESTATUS[0]}
summary=$(grep -E 'Total: [0-9]+, Errors' /tmp/xunit-$$.log | tail -1)
rm -f /tmp/xunit-$$.log
[ -n "$summary" ] || { echo "the test runner printed no summary"; exit 1; }
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ]

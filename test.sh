#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Musketeer.sln -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(cd tests/bin/Release/net48 && mono "$runner" Brarenix.Musketeer.Server.Tests.dll -noshadow -parallel none 2>&1)
code=$?
echo "$out"
summary=$(echo "$out" | grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' | tail -1)
read -r total errors failed skipped <<<"$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
total=${total:-0}; errors=${errors:-1}; failed=${failed:-0}; skipped=${skipped:-0}
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$code" -eq 0 ] && [ "$total" -gt 0 ]

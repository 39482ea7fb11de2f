#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono; ends with "N passed, N failed".
# The engine is one per process, and two test collections each run it as the program does: the tests of the
# "server" collection (ServerJobsTests, EngineRulesTests) run in a second process.
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Musketeer.sln -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
ns=Brarenix.Musketeer.Server.Tests
server=(-class $ns.ServerJobsTests -class $ns.EngineRulesTests)
others=(-noclass $ns.ServerJobsTests -noclass $ns.EngineRulesTests)
passed=0; failed=0; code=0; total=0
for part in others server; do
    declare -n filter=$part
    out=$(cd tests/bin/Release/net48 && mono "$runner" Brarenix.Musketeer.Server.Tests.dll -noshadow -parallel none "${filter[@]}" 2>&1)
    c=$?
    echo "$out"
    summary=$(echo "$out" | grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' | tail -1)
    read -r t e f s <<<"$(echo "$summary" | grep -o '[0-9]\+' | tr '\n' ' ')"
    t=${t:-0}; e=${e:-1}; f=${f:-0}; s=${s:-0}
    passed=$((passed + t - f - e - s)); failed=$((failed + f + e)); total=$((total + t))
    [ "$c" -eq 0 ] || code=$c
done
echo "$passed passed, $failed failed"
[ "$code" -eq 0 ] && [ "$total" -gt 0 ]

#!/bin/bash
# Builds the site and the stand-ins, then runs all tests (tests/LPWAS.Tests.csproj, under Mono).
set -e
cd "$(dirname "$0")"
dotnet build LPWAS.csproj
bash stubs/xsp/build.sh
dotnet build stubs/sqlserver/SqlServerStandIn.csproj -o stubs/sqlserver/bin
dotnet build stubs/keygen/KeyGen.csproj
out="$(mktemp)"
set +e
dotnet test tests/LPWAS.Tests.csproj --logger "console;verbosity=normal" | tee "$out"
rc=${PIPESTATUS[0]}
passed=$(sed -n 's/^ *Passed: *\([0-9]*\)$/\1/p' "$out" | tail -1)
failed=$(sed -n 's/^ *Failed: *\([0-9]*\)$/\1/p' "$out" | tail -1)
rm -f "$out"
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc

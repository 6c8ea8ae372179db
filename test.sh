#!/bin/bash
# Builds the site and the stand-ins, then runs all tests (tests/LPWAS.Tests.csproj, under Mono).
set -e
cd "$(dirname "$0")"
dotnet build LPWAS.csproj
bash stubs/xsp/build.sh
dotnet build stubs/sqlserver/SqlServerStandIn.csproj -o stubs/sqlserver/bin
dotnet build stubs/keygen/KeyGen.csproj
dotnet test tests/LPWAS.Tests.csproj --logger "console;verbosity=normal"

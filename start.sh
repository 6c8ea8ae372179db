#!/bin/bash
# Builds the site and the stand-ins, starts the SQL Server stand-in and serves web/ with the patched xsp4
# on http://127.0.0.1:${LPWAS_PORT:-8080}/ ; xsp4 is started again whenever it exits (an application
# restart ends it). Ctrl-C stops everything.
set -e
cd "$(dirname "$0")"
root="$(pwd)"
port="${LPWAS_PORT:-8080}"
dbport="${LPWAS_DB_PORT:-14330}"

dotnet build LPWAS.csproj
bash stubs/xsp/build.sh
dotnet build stubs/sqlserver/SqlServerStandIn.csproj -o stubs/sqlserver/bin
dotnet build stubs/keygen/KeyGen.csproj

mkdir -p data/xsp-tmp
dotnet stubs/sqlserver/bin/SqlServerStandIn.dll "$dbport" "$root/data/lpwas.db" &
dbpid=$!
xsppid=
stop() {
	trap - INT TERM EXIT
	[ -n "$xsppid" ] && kill "$xsppid" 2>/dev/null
	kill "$dbpid" 2>/dev/null
	exit 0
}
trap stop INT TERM EXIT
set +e

cd web
echo "Serving http://127.0.0.1:$port/ (Ctrl-C stops)"
while kill -0 "$dbpid" 2>/dev/null; do
	TMPDIR="$root/data/xsp-tmp" MONO_IOMAP=all MONO_PATH="$root/stubs/xsp/out" \
		mono "$root/stubs/xsp/out/xsp4.exe" --address 127.0.0.1 --port "$port" --nonstop &
	xsppid=$!
	wait "$xsppid"
	xsppid=
	sleep 1
done
echo "SQL Server stand-in ended" >&2

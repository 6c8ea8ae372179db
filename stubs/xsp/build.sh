#!/bin/bash
# Host fix: builds a copy of Debian's xsp4.exe that starts on Mono 6 (see TlsTypes.cs, Retarget.cs).
# Output in stubs/xsp/out; run it as: MONO_PATH=stubs/xsp/out mono stubs/xsp/out/xsp4.exe ...
set -e
here="$(cd "$(dirname "$0")" && pwd)"
out="$here/out"
src=/usr/lib/mono/4.5/xsp4.exe
[ -f "$out/xsp4.exe" ] && [ "$out/xsp4.exe" -nt "$src" ] && [ "$out/xsp4.exe" -nt "$here/TlsTypes.cs" ] && exit 0
cecil="$(ls -d /usr/lib/mono/gac/Mono.Cecil/0.11.*/Mono.Cecil.dll | tail -1)"
mkdir -p "$out"
mcs -nologo -target:library -out:"$out/XspTlsTypes.dll" "$here/TlsTypes.cs"
mcs -nologo -r:"$cecil" -out:"$out/Retarget.exe" "$here/Retarget.cs"
mono "$out/Retarget.exe" "$src" "$out/xsp4.exe"

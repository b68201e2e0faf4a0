#!/usr/bin/env bash
# Builds the four parts and the tests, and the native stand-ins of stubs/ beside the exe and the
# tests. Installs with apt-get what a new machine lacks.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-runtime mono-devel libmono-system-windows-forms4.0-cil libmono-system-web-services4.0-cil
          libmono-system-management4.0-cil libmono-system-xml-linq4.0-cil
          libmono-system-runtime4.0-cil libgdiplus xvfb xdotool xclip ca-certificates python3 gcc"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests/Tests.csproj -nologo -v q
for dir in 002_CEPSWACT/bin/Debug/net48 tests/bin/Debug/net48; do
    gcc -shared -fPIC -O2 -o "$dir/libkernel32.so" stubs/kernel32.c
    gcc -shared -fPIC -O2 -o "$dir/libhdsm.so" stubs/hdsm.c
done

# Sourced by test.sh and start.sh, from the project's folder: installs with apt-get what a new
# machine lacks, builds the four parts and the tests, and the native stand-ins of stubs/ beside the
# exe and the tests, and, where no display is set, starts Xvfb on a free one.
packages="mono-runtime mono-devel libmono-system-windows-forms4.0-cil libmono-system-web-services4.0-cil
          libmono-system-management4.0-cil libmono-system-xml-linq4.0-cil
          libmono-system-runtime4.0-cil libgdiplus xvfb xdotool xclip ca-certificates python3 gcc"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests/Tests.csproj -nologo -v q
for dir in CEPSWACT/bin/Debug/net48 tests/bin/Debug/net48; do
    gcc -shared -fPIC -O2 -o "$dir/libkernel32.so" stubs/kernel32.c
    gcc -shared -fPIC -O2 -o "$dir/libhdsm.so" stubs/hdsm.c
done
export MONO_IOMAP=all
# Ends the processes named and the Xvfb started here, and waits for them.
stop() { kill "$@" ${xvfb:-} 2>/dev/null; wait; }
if [ -z "${DISPLAY:-}" ]; then
    displayfile=$(mktemp)
    Xvfb -displayfd 3 -noreset -screen 0 1024x768x24 3>"$displayfile" 2>/dev/null &
    xvfb=$!
    until [ -s "$displayfile" ] || ! kill -0 $xvfb; do sleep 0.1; done
    export DISPLAY=:$(cat "$displayfile")
    until xdotool getdisplaygeometry >/dev/null 2>&1; do sleep 0.1; done
    echo "display $DISPLAY"
fi

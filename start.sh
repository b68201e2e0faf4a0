#!/usr/bin/env bash
# Plays the calling application: starts the licence-server stand-in, runs CEPSWACT.exe with its six
# arguments from the example inputs in stubs/example, and prints user.lif and the exit code when
# the window closes. Settings, all optional:
#   IDS=1            the first argument is the Android ids file instead of the results file
#   RESOURCES=path   the resource file (fifth argument); "" takes RES/Default_DE.INL
#   CODE=code        the licence code (sixth argument); "" fills in the licence file's code
#   PROXY=1          a seventh argument: the calls go through the stand-in as proxy "127.0.0.1;port;alice;secret"
#   PORT=8765        the stand-in's port
set -euo pipefail
cd "$(dirname "$0")"
source setup.sh
port=${PORT:-8765}
python3 stubs/licence_server.py "$port" &
server=$!
trap 'stop $server' EXIT
url="http://127.0.0.1:$port/CEPService.php"
extra=()
if [ -n "${PROXY:-}" ]; then
    # .NET never sends loopback addresses through a proxy: this name is reached through it alone.
    url="http://licence-server.invalid/CEPService.php"
    extra=("127.0.0.1;$port;alice;secret")
fi
bin=CEPSWACT/bin/Debug/net48
sed -i -E "s#<appSettings */>|<appSettings>.*</appSettings>#<appSettings><add key=\"CEPServiceUrl\" value=\"$url\" /></appSettings>#" $bin/CEPSWACT.exe.config
mkdir -p out
root=$PWD
first=$root/stubs/example/Results.xml
[ -n "${IDS:-}" ] && first=$root/stubs/example/ids.txt
set +e
(cd $bin && mono CEPSWACT.exe "$first" "$root/out/user.lic" "$root/out/certificate.txt" \
    "$root/stubs/example/License.rtf" "${RESOURCES:-}" "${CODE:-}" "${extra[@]}")
code=$?
echo "user.lif: $(cat $bin/user.lif)"
echo "exit code: $((code > 127 ? code - 256 : code))"

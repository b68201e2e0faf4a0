#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, on Xvfb where no display is set.
set -euo pipefail
cd "$(dirname "$0")"
bash build.sh
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
    export DISPLAY=:97
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
    trap "kill $!" EXIT
    sleep 1
fi
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll -noshadow | tee /tmp/xunit.log
# The plain closing line: errors count as failures.
awk -F'[:,] *' '/Total:/ { print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }' /tmp/xunit.log

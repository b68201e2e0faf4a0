#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, on Xvfb where no display is set.
set -euo pipefail
cd "$(dirname "$0")"
source setup.sh
trap stop EXIT
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll -noshadow | tee /tmp/xunit.log
# The plain closing line: errors count as failures.
awk -F'[:,] *' '/Total:/ { print $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }' /tmp/xunit.log

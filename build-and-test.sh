#!/usr/bin/env bash
# Builds src/, stubs/ and tests/, then runs the tests under Mono with xunit's console runner.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build AirParrot3.slnx -c Release
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
status=0
mono "$runner" tests/AirParrot3.Tests/bin/Release/net48/AirParrot3.Tests.dll | tee /tmp/airparrot3-tests.txt || status=$?
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' /tmp/airparrot3-tests.txt | tail -n 1)
if [ -n "$summary" ]; then
  set -- $(echo "$summary" | tr -dc '0-9 ')
  echo "$(( $1 - $2 - $3 - $4 )) passed, $(( $2 + $3 )) failed, $4 skipped"
fi
exit $status

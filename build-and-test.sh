#!/bin/bash
# Builds every project of the solution and runs all tests with xunit's console runner under Mono.
set -e -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Ixrivio.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow | tee /tmp/xunit-$$.log
# The runner's summary as the plain closing line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit-$$.log |
    { read total errors failed skipped; echo "$((total - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"; }
rm -f /tmp/xunit-$$.log

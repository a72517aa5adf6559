#!/usr/bin/env bash
# Builds the plug-in, the stand-ins, the host and the tests, runs the tests under mono and prints
# "N passed, N failed"; exits non-zero on a build error or a failed test.
set -u
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb || exit 1
fi
dotnet build ZenviNia.sln -c Release -nologo -v:q -clp:ErrorsOnly || exit 1
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mkdir -p TestResults
export MONO_IOMAP=all
xvfb-run -a mono "$runner" tests/bin/Release/net48/ZenviNia.Tests.dll -noappdomain -parallel none -noshadow -xml TestResults/results.xml
status=$?
line=$(grep -o '<assembly [^>]*>' TestResults/results.xml 2>/dev/null | head -1)
passed=$(echo "$line" | sed -n 's/.* passed="\([0-9]*\)".*/\1/p')
failed=$(echo "$line" | sed -n 's/.* failed="\([0-9]*\)".*/\1/p')
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$status" -eq 0 ] && [ -n "$passed" ] && [ "${failed:-1}" -eq 0 ]

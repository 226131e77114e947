#!/bin/bash
# Builds the solution and runs the tests under mono (inside Xvfb, since WinForms types are touched).
# Ends with the line "N passed, N failed".
set -u
cd "$(dirname "$0")"
dotnet build ELSATRA.slnx -c Release -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
pkgs=${NUGET_PACKAGES:-$HOME/.nuget/packages}
runner=$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
xml=$(mktemp)
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$(mktemp -d)}
xvfb-run -a -s "-screen 0 1024x768x24" mono "$runner" tests/ELSATRA.Tests/bin/Release/ELSATRA.Tests.dll -nologo -parallel none -xml "$xml"; rc=$?
grep -o '<assembly [^>]*>' "$xml" | awk '
  function n(k,  m){ return match($0, k "=\"[0-9]+\"") ? substr($0, RSTART+length(k)+2, RLENGTH-length(k)-3)+0 : 0 }
  { p+=n("passed"); f+=n("failed")+n("errors"); s+=n("skipped") }
  END { printf "%d passed, %d failed\n", p, f + (p+f == 0 && '"$rc"' != 0) }'
rm -f "$xml"; exit $rc

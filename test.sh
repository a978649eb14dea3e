#!/usr/bin/env bash
# Builds the seven parts, the stand-ins, the example and the tests, then runs the tests under Mono.
# Arguments are passed to the xunit console runner (e.g. -method Tests.RtssClientTests.*).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Security.slnx -nologo -v q -clp:ErrorsOnly
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
mono "$runner" tests/bin/Debug/Tests.dll "$@"

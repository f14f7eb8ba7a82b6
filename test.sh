#!/usr/bin/env bash
# Builds every project and runs all tests (the README's test command).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build LeadershipOIApp.sln -nologo -v q
dotnet test LeadershipOIApp.sln --no-build -nologo 2>&1 | tee /tmp/leadershipoi-tests.log
grep -E "^(Passed|Failed)!" /tmp/leadershipoi-tests.log | sed -E 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 \1/' \
  | awk '{p+=$1; f+=$2} END {print p " passed, " f " failed"}'

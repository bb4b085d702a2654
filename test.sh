#!/usr/bin/env bash
# Builds every part and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
# The site's tests need its fixed ports on 127.0.0.1: runs of test.sh on one machine take turns.
exec 9>"${TMPDIR:-/tmp}/backend-test.lock"
flock 9
dotnet build BackEnd.sln
# The site's tests (tests/BackEnd.Tests/Site) run against the site as its start command serves it,
# and ExampleSiteTests (tests/BackEnd.Tests/EntityDAO) against the library's example.
trap 'bash 003_RanchBuddyWeb/stop.sh; bash 001_GarlaNiaDataSources/example/stop.sh' EXIT
bash 003_RanchBuddyWeb/start.sh 9>&-
bash 001_GarlaNiaDataSources/example/start.sh 9>&-
# The designer's tests (tests/BackEnd.Tests/Designer) open WinForms windows, which need an X
# display: without one they run on Xvfb.
if [ -n "${DISPLAY:-}" ]; then
  dotnet test BackEnd.sln --no-build
else
  xvfb-run -a -s "-screen 0 1280x800x24" dotnet test BackEnd.sln --no-build
fi

#!/usr/bin/env bash
# Builds every part and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln
# The site's tests (tests/BackEnd.Tests/Site) run against the site as its start command serves it.
bash 003_RanchBuddyWeb/start.sh
trap 'bash 003_RanchBuddyWeb/stop.sh' EXIT
# The designer's tests (tests/BackEnd.Tests/Designer) open WinForms windows, which need an X
# display: without one they run on Xvfb.
if [ -n "${DISPLAY:-}" ]; then
  dotnet test BackEnd.sln --no-build
else
  xvfb-run -a -s "-screen 0 1280x800x24" dotnet test BackEnd.sln --no-build
fi

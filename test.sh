#!/usr/bin/env bash
# Builds every part and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln
# The site's tests (tests/BackEnd.Tests/Site) run against the site as its start command serves it.
bash 003_RanchBuddyWeb/start.sh
trap 'bash 003_RanchBuddyWeb/stop.sh' EXIT
dotnet test BackEnd.sln --no-build

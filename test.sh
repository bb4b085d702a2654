#!/usr/bin/env bash
# Builds every part and runs all the tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.sln
dotnet test BackEnd.sln --no-build

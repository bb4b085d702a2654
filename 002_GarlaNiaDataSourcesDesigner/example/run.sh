#!/usr/bin/env bash
# Builds and runs the designer's example, a WinForms program that plays Visual Studio's part and
# opens the EntityDAODataSource wizard. It uses $DISPLAY when set, else starts Xvfb on :99.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q GarlaNia.DataSources.Designer.Example.csproj
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :99 -screen 0 1280x800x24 &
  xvfb=$!
  trap 'kill $xvfb' EXIT
  export DISPLAY=:99
  sleep 1
fi
mono bin/Debug/net48/GarlaNia.DataSources.Designer.Example.exe

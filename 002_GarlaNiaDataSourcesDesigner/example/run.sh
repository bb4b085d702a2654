#!/usr/bin/env bash
# Builds and runs the designer's example, a WinForms program that plays Visual Studio's part and
# opens the EntityDAODataSource wizard. It uses $DISPLAY when set, else starts Xvfb on a free
# display from :99 up and says which.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q GarlaNia.DataSources.Designer.Example.csproj
if [ -z "${DISPLAY:-}" ]; then
  n=99
  while [ -e /tmp/.X11-unix/X$n ] || [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
  Xvfb :$n -screen 0 1280x800x24 &
  xvfb=$!
  trap 'kill $xvfb' EXIT
  export DISPLAY=:$n
  sleep 1
  echo "The example runs on Xvfb's display $DISPLAY."
fi
mono bin/Debug/net48/GarlaNia.DataSources.Designer.Example.exe

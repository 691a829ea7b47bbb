#!/usr/bin/env bash
# Starts the SQL Server stand-in and the libraries' example window (on the user's display, or Xvfb when there is none).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServer/start-db.sh
dotnet build examples/LibrariesExample -v q -nologo
exe=examples/LibrariesExample/bin/Debug/net48/LibrariesExample.exe
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi

#!/usr/bin/env bash
# Builds everything and runs all tests: starts the SQL Server stand-in (MariaDB), then the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/SqlServer/start-db.sh
xvfb-run -a dotnet test VALVINOR.slnx

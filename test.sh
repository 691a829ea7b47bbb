#!/usr/bin/env bash
# Builds everything and runs all tests: starts the SQL Server stand-in (MariaDB), then the test
# projects one after another (they share the database) under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/SqlServer/start-db.sh
dotnet build VALVINOR.slnx -nologo -v q
xvfb-run -a dotnet test VALVINOR.slnx --no-build -m:1

#!/usr/bin/env bash
# Stand-in for SQL Server: starts MariaDB (--sql-mode=MSSQL, so [name] quoting works) on 127.0.0.1
# in its own data folder, then creates the database "valvinor" afresh with the schema of
# VALVINOR.BAL and the stand-in stored procedures. Usage: stubs/SqlServer/start-db.sh [port]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(cd "$here/../.." && pwd)
port=${1:-${VALVINOR_DB_PORT:-3407}}
data=${VALVINOR_DB_DIR:-/tmp/valvinor-mariadb-$port}
sock=$data/mysqld.sock
client() { mariadb --protocol=socket --socket="$sock" -uroot "$@"; }
if ! client -e "select 1" >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --no-defaults --user=root --datadir="$data" --auth-root-authentication-method=normal >"$data/install.log" 2>&1
  fi
  mariadbd --no-defaults --user=root --datadir="$data" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --sql-mode=MSSQL --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --pid-file="$data/mysqld.pid" --log-error="$data/error.log" >/dev/null 2>&1 &
  for _ in $(seq 1 60); do client -e "select 1" >/dev/null 2>&1 && break; sleep 0.5; done
fi
client -e "drop database if exists valvinor; create database valvinor;"
client valvinor < "$top/VALVINOR.BAL/sql/schema.sql"
client valvinor < "$here/procedures.sql"
echo "SQL Server stand-in (MariaDB) ready on 127.0.0.1:$port, database valvinor"

#!/usr/bin/env bash
# Part of the SQL Server stand-in: starts a MariaDB server of its own on 127.0.0.1 in MSSQL mode,
# with the user the machine settings name (pegasus / pegasus). Idempotent.
# Usage: start-mariadb.sh [PORT] [DATADIR]   (defaults 3307 and /tmp/pegasus-mariadb)
set -euo pipefail
port=${1:-3307}
dir=${2:-/tmp/pegasus-mariadb}
if mariadb-admin --protocol=tcp -h 127.0.0.1 -P "$port" -u pegasus -ppegasus ping >/dev/null 2>&1; then
  exit 0
fi
if [ ! -d "$dir/data/mysql" ]; then
  mkdir -p "$dir/data"
  mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$dir/data" --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
fi
mariadbd --no-defaults --user="$(id -un)" --datadir="$dir/data" --socket="$dir/mysqld.sock" \
  --bind-address=127.0.0.1 --port="$port" --sql-mode=MSSQL --character-set-server=utf8mb4 \
  --skip-log-bin --pid-file="$dir/mysqld.pid" >"$dir/server.log" 2>&1 &
for _ in $(seq 60); do
  mariadb-admin --socket="$dir/mysqld.sock" -u root ping >/dev/null 2>&1 && break
  sleep 0.5
done
mariadb --socket="$dir/mysqld.sock" -u root -e "CREATE USER IF NOT EXISTS 'pegasus'@'127.0.0.1' IDENTIFIED BY 'pegasus'; GRANT ALL ON *.* TO 'pegasus'@'127.0.0.1';"

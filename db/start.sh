#!/usr/bin/env bash
# Starts the database stand-in: MariaDB (Debian's mariadb-server) in its Oracle mode, in a
# temporary folder of this machine, reached through a Unix socket only (no network port).
# It loads schema.sql and prints the line that sets ORACLE_STANDIN, the connection string that
# the tests and the example hand to OracleConnection. STANDIN_DIR chooses the folder; a server
# already running there is reused. Stop it with: kill "$(cat "$STANDIN_DIR/mariadb.pid")"
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dir=${STANDIN_DIR:-/tmp/oracle-standin}
sock="$dir/mariadb.sock"
mkdir -p "$dir"
if ! mariadb-admin --no-defaults --socket="$sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$dir/data/mysql" ]; then
    mariadb-install-db --no-defaults --datadir="$dir/data" --user=root \
      --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
  fi
  # lower_case_table_names: the SQL mixes the case of table names.
  # sql-mode=ORACLE: DUAL, VARCHAR2, NVL, SYSDATE, ROWNUM and || run as the given SQL writes them.
  mariadbd --no-defaults --datadir="$dir/data" --socket="$sock" --pid-file="$dir/mariadb.pid" \
    --skip-networking --user=root --lower-case-table-names=1 --sql-mode=ORACLE \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --log-error="$dir/error.log" >/dev/null 2>&1 &
  for _ in $(seq 1 60); do
    mariadb-admin --no-defaults --socket="$sock" -uroot ping >/dev/null 2>&1 && break
    sleep 0.5
  done
fi
mariadb --no-defaults --socket="$sock" -uroot --default-character-set=utf8mb4 <"$here/schema.sql"
echo "export ORACLE_STANDIN='Server=$sock;Protocol=Unix;User ID=root;Database=orcl;AllowUserVariables=true'"

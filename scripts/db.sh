#!/usr/bin/env bash
# Starts MariaDB if needed and applies db/*.sql (databases ixremex and ixremex_report,
# user ixremex / password ixremex). Run as root. Idempotent.
#   scripts/db.sh           create what is missing, keep data
#   scripts/db.sh --reset   drop both databases first, then recreate them empty (seed rows only)
set -e
cd "$(dirname "$0")/.."

case "${1:-}" in
  "") reset=0 ;;
  --reset) reset=1 ;;
  *) echo "usage: scripts/db.sh [--reset]" >&2; exit 2 ;;
esac

if ! mysqladmin ping >/dev/null 2>&1; then
  service mariadb start >/dev/null
  for _ in $(seq 1 60); do
    mysqladmin ping >/dev/null 2>&1 && break
    sleep 1
  done
  mysqladmin ping >/dev/null 2>&1 || { echo "db.sh: MariaDB did not start" >&2; exit 1; }
fi

if [ "$reset" = 1 ]; then
  mysql -e "DROP DATABASE IF EXISTS ixremex; DROP DATABASE IF EXISTS ixremex_report;"
fi

mysql < db/management.sql
mysql < db/reportservice.sql

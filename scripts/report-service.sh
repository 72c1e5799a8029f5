#!/bin/bash
# Starts or stops the report service under mono-service from its build output (build it first; the
# management service must run). Start creates its database when missing (scripts/db.sh).
#   scripts/report-service.sh start|stop
set -euo pipefail
cd "$(dirname "$0")/.."
. scripts/ports.sh
dir="$PWD/src/IXREMEX.ReportService/bin/Debug"
lock="$PWD/run/report-service.lock"
running() { [ -s "$lock" ] && kill -0 "$(cat "$lock")" 2>/dev/null; }
case "${1:-}" in
  start)
    running && { echo "report service already runs"; exit 0; }
    bash scripts/db.sh
    mkdir -p run
    mono-service -l:"$lock" -d:"$dir" "$dir/IXREMEX.ReportService.exe"
    wait_ports 8703 && exit 0
    echo "report service did not open port 8703 (errors go to syslog)" >&2
    exit 1 ;;
  stop)
    running || exit 0
    pid="$(cat "$lock")"
    kill -TERM "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 1; done ;;
  *) echo "usage: scripts/report-service.sh start|stop" >&2; exit 2 ;;
esac

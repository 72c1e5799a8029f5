#!/bin/bash
# Starts or stops the report service under mono-service from its build output (build it first; the
# management service must run). Start creates its database when missing (scripts/db.sh).
#   scripts/report-service.sh start|stop
set -euo pipefail
cd "$(dirname "$0")/.."
dir="$PWD/007_LorbeviaReportService/src/Lorbevia.ReportService/bin/Debug"
lock="$PWD/run/report-service.lock"
running() { [ -s "$lock" ] && kill -0 "$(cat "$lock")" 2>/dev/null; }
case "${1:-}" in
  start)
    running && { echo "report service already runs"; exit 0; }
    bash scripts/db.sh
    mkdir -p run
    mono-service -l:"$lock" -d:"$dir" "$dir/IXREMEX.ReportService.exe"
    for _ in $(seq 1 60); do
      (exec 3<>/dev/tcp/127.0.0.1/8703) 2>/dev/null && exit 0
      sleep 1
    done
    echo "report service did not open port 8703 (errors go to syslog)" >&2
    exit 1 ;;
  stop)
    running || exit 0
    pid="$(cat "$lock")"
    kill -TERM "$pid"
    while kill -0 "$pid" 2>/dev/null; do sleep 1; done ;;
  *) echo "usage: scripts/report-service.sh start|stop" >&2; exit 2 ;;
esac

#!/bin/bash
# Starts (after MariaDB and ActiveMQ) or stops the management service built by `dotnet build IXREMEX.sln`.
# SOAP: http://127.0.0.1:8701/ManagementService  REST: http://127.0.0.1:8702/ClientService
set -euo pipefail
cd "$(dirname "$0")/.."
. scripts/ports.sh
pidfile="$PWD/run/management-service.pid"
mkdir -p run
case "${1:-start}" in
  start)
    bash scripts/db.sh
    bash scripts/activemq.sh
    cd src/IXREMEX.ManagementService/bin/Debug
    nohup mono IXREMEX.ManagementService.exe > management-service.log 2>&1 < /dev/null &
    echo $! > $pidfile
    wait_ports 8702 && exit 0
    echo "management service did not start, see src/IXREMEX.ManagementService/bin/Debug/management-service.log" >&2
    exit 1 ;;
  stop)
    [ -f $pidfile ] && kill "$(cat $pidfile)" 2>/dev/null || true
    rm -f $pidfile ;;
esac

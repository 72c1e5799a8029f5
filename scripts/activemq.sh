#!/bin/bash
# Starts the ActiveMQ broker (Debian package) on 127.0.0.1 with STOMP on port 61613, unless it already runs.
set -euo pipefail
cd "$(dirname "$0")/.."
. scripts/ports.sh
port_open 61613 && exit 0
base="$PWD/run/activemq"
mkdir -p $base/conf $base/data
(cd $base && nohup java -Dactivemq.home=/usr/share/activemq -Dactivemq.base=$base -Dactivemq.conf=$base/conf \
  -Dactivemq.data=$base/data -jar /usr/share/activemq/bin/activemq.jar start \
  'broker:(tcp://127.0.0.1:61616,stomp://127.0.0.1:61613)?useJmx=false&persistent=false' \
  > activemq.log 2>&1 < /dev/null &)
wait_ports 61613 && exit 0
echo "ActiveMQ did not start" >&2
exit 1

#!/bin/bash
# Starts the ActiveMQ broker (Debian package) on 127.0.0.1 with STOMP on port 61613, unless it already runs.
set -euo pipefail
cd "$(dirname "$0")/.."
port_open() { (exec 3<>/dev/tcp/127.0.0.1/61613) 2>/dev/null; }
port_open && exit 0
base="$PWD/run/activemq"
mkdir -p $base/conf $base/data
(cd $base && nohup java -Dactivemq.home=/usr/share/activemq -Dactivemq.base=$base -Dactivemq.conf=$base/conf \
  -Dactivemq.data=$base/data -jar /usr/share/activemq/bin/activemq.jar start \
  'broker:(tcp://127.0.0.1:61616,stomp://127.0.0.1:61613)?useJmx=false&persistent=false' \
  > activemq.log 2>&1 < /dev/null &)
for i in $(seq 1 60); do
  port_open && exit 0
  sleep 1
done
echo "ActiveMQ did not start" >&2
exit 1

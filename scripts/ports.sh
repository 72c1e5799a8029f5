# Port checks the start scripts share (sourced).
port_open() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
# wait_ports PORT...: waits up to 60 s until every port answers.
wait_ports() {
  for _ in $(seq 1 60); do
    local open=1
    for port in "$@"; do port_open "$port" || open=0; done
    [ $open = 1 ] && return 0
    sleep 1
  done
  return 1
}

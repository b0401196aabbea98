#!/bin/bash
# Starts the stand-ins for the program's servers (collection server, authorization and invoice web
# service, tax bureau site: servers.py) after setup.sh (arguments go to it); returns once all three
# accept connections. The process id is kept in $STUB_VAR/servers.pid, its output in servers.log.
set -e
S=$(cd "$(dirname "$0")" && pwd)
export STUB_VAR=${STUB_VAR:-$S/var}
"$S/setup.sh" "$@"
P=$STUB_VAR/servers.pid
if [ -s "$P" ] && grep -qs servers.py "/proc/$(cat "$P")/cmdline"; then
  kill "$(cat "$P")" || true
  for i in $(seq 50); do kill -0 "$(cat "$P")" 2>/dev/null || break; sleep 0.1; done
fi
nohup /usr/bin/python3 "$S/servers.py" </dev/null >>"$STUB_VAR/servers.log" 2>&1 &
echo $! >"$P"
for i in $(seq 100); do
  (: </dev/tcp/127.0.0.1/8088 && : </dev/tcp/127.0.0.1/6086 && : </dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0
  kill -0 $! 2>/dev/null || break
  sleep 0.1
done
echo "start.sh: servers did not start, see $STUB_VAR/servers.log" >&2
exit 1

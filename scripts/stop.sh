#!/usr/bin/env bash
# Stops what scripts/start.sh started in $RUN_DIR.
RUN_DIR=${RUN_DIR:-/tmp/talvaza}
for pidfile in "$RUN_DIR"/*.pid; do
    [ -f "$pidfile" ] || continue
    kill -- -"$(cat "$pidfile")" 2>/dev/null
    rm -f "$pidfile"
done
pgbin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
if [ -f "$RUN_DIR/pg/postmaster.pid" ]; then
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$RUN_DIR/pg" -m fast -w stop > /dev/null
fi
exit 0

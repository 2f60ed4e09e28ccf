#!/usr/bin/env bash
# Installs what is missing, builds, starts everything on a fresh $RUN_DIR (default
# /tmp/talvaza-test), loads tests/seed.sql, runs every test under mono, then stops it all.
# Ends with the line "N passed, N failed".
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
export RUN_DIR=${RUN_DIR:-/tmp/talvaza-test}
export MAIL_DIR=$RUN_DIR/mail
"$top/scripts/stop.sh"
rm -rf "$RUN_DIR"
trap '"$top/scripts/stop.sh"' EXIT
"$top/scripts/start.sh"
PGPASSWORD=talvaza psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "${PG_PORT:-5433}" -U talvaza -d talvaza -f "$top/tests/seed.sql"

dotnet build "$top/tests/WcfTalvaZa.Tests.csproj" -nologo -v q
runner=$(dotnet nuget locals global-packages -l | sed "s/^global-packages: //")xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
set +e
mono "$runner" "$top/tests/bin/Debug/net48/WcfTalvaZa.Tests.dll" -parallel none | tee "$RUN_DIR/xunit.log"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E 'Total: [0-9]+' "$RUN_DIR/xunit.log" | tail -n 1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit "$status"

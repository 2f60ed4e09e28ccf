#!/usr/bin/env bash
# Installs what is missing (scripts/install.sh), then starts everything the service needs and
# the service on http://127.0.0.1:$HTTP_PORT/TalvaZa.svc/: PostgreSQL with the database of db/
# loaded, the SQL Server stand-in (stubs/SqlServer), the SMTP server that keeps mail in $MAIL_DIR,
# mono's FastCGI ASP.NET host serving src/, and nginx in front.
# Everything runs in the background; scripts/stop.sh ends it. Settings (environment, with defaults):
# RUN_DIR, PG_PORT, TDS_PORT (also in src/Web.config), SMTP_PORT (also in src/Web.config),
# FCGI_PORT, HTTP_PORT, MAIL_DIR.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
export RUN_DIR=${RUN_DIR:-/tmp/talvaza}
export PG_PORT=${PG_PORT:-5433}
export TDS_PORT=${TDS_PORT:-1433}
SMTP_PORT=${SMTP_PORT:-2525}
FCGI_PORT=${FCGI_PORT:-9000}
HTTP_PORT=${HTTP_PORT:-8080}
MAIL_DIR=${MAIL_DIR:-$RUN_DIR/mail}
DB=talvaza
export PGPASSWORD=talvaza
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

"$top/scripts/install.sh"
"$top/scripts/stop.sh"
mkdir -p "$RUN_DIR" "$MAIL_DIR/tmp" "$MAIL_DIR/new" "$MAIL_DIR/cur"
install -d -o postgres "$RUN_DIR/pgsocket"

dotnet build "$top/src/WcfTalvaZa.csproj" -nologo -v q
dotnet build "$top/stubs/SqlServer/SqlServerStub.csproj" -nologo -v q -o "$RUN_DIR/stub"

background() { # name, command...
    local name=$1
    shift
    setsid nohup "$@" > "$RUN_DIR/$name.log" 2>&1 < /dev/null &
    echo $! > "$RUN_DIR/$name.pid"
}

# PostgreSQL refuses to run as root: its cluster belongs to the postgres user.
if [ ! -d "$RUN_DIR/pg" ]; then
    install -d -o postgres "$RUN_DIR/pg"
    runuser -u postgres -- "$pgbin/initdb" -D "$RUN_DIR/pg" -A trust --auth-host=scram-sha-256 -U postgres > "$RUN_DIR/initdb.log"
    fresh=1
fi
runuser -u postgres -- "$pgbin/pg_ctl" -D "$RUN_DIR/pg" -l "$RUN_DIR/pg/server.log" -w \
    -o "-p $PG_PORT -k $RUN_DIR/pgsocket -c listen_addresses=127.0.0.1" start > /dev/null
if [ -n "${fresh:-}" ]; then
    psql -q -h "$RUN_DIR/pgsocket" -p "$PG_PORT" -U postgres -d postgres \
        -c "CREATE ROLE $DB LOGIN PASSWORD '$PGPASSWORD'" -c "CREATE DATABASE $DB OWNER $DB"
    for f in db/schema.sql db/procedures.sql stubs/SqlServer/tsql.sql; do
        psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PG_PORT" -U $DB -d $DB -f "$top/$f"
    done
fi

background stub dotnet "$RUN_DIR/stub/SqlServerStub.dll"
background smtp /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$MAIL_DIR"
background fastcgi fastcgi-mono-server4 "/applications=/:$top/src" "/socket=tcp:127.0.0.1:$FCGI_PORT"

cat > "$RUN_DIR/nginx.conf" <<NGINX
user root;
daemon off;
pid $RUN_DIR/nginx.run;
error_log $RUN_DIR/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN_DIR/nginx-body;
    fastcgi_temp_path $RUN_DIR/nginx-fastcgi;
    proxy_temp_path $RUN_DIR/nginx-proxy;
    uwsgi_temp_path $RUN_DIR/nginx-uwsgi;
    scgi_temp_path $RUN_DIR/nginx-scgi;
    server {
        listen 127.0.0.1:$HTTP_PORT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $top/src\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
NGINX
background nginx nginx -c "$RUN_DIR/nginx.conf"

# The first request compiles the service; wait until it answers.
for i in $(seq 1 120); do
    if curl -sf -X POST -H 'Content-Type: application/json' -d '{}' \
        "http://127.0.0.1:$HTTP_PORT/TalvaZa.svc/Login" > /dev/null 2>&1; then
        echo "TalvaZa service on http://127.0.0.1:$HTTP_PORT/TalvaZa.svc/ (mail in $MAIL_DIR)"
        exit 0
    fi
    sleep 1
done
echo "the service did not answer; see the logs in $RUN_DIR" >&2
exit 1

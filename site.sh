#!/usr/bin/env bash
# Installs what is missing, builds, and runs the site on nginx + fastcgi-mono-server4 + MariaDB.
#   ./site.sh start   build, start MariaDB (creating and seeding the database on first run) and the site
#   ./site.sh stop    stop what start started
#   ./site.sh test    start on a freshly seeded database, run the tests, stop
# Settings: PORT (default 8080), FASTCGI_PORT (default 9000).
set -euo pipefail
ROOT="$(cd "$(dirname "$0")" && pwd)"
SRC="$ROOT/src"
RUN="$ROOT/.run"
PORT="${PORT:-8080}"
FASTCGI_PORT="${FASTCGI_PORT:-9000}"
DB=misalio
XUNIT="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"

install() {
    local missing=()
    command -v mono >/dev/null || missing+=(mono-complete)
    command -v fastcgi-mono-server4 >/dev/null || missing+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || missing+=(nginx-light)
    command -v mysqld_safe >/dev/null || missing+=(mariadb-server)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
}

build() {
    dotnet build "$ROOT/MisaLio.sln" -nologo -v q
}

start_db() {
    mkdir -p "$RUN"
    if ! mysqladmin ping >/dev/null 2>&1; then
        mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
        (mysqld_safe --user=mysql </dev/null >"$RUN/mariadb.log" 2>&1 &)
        touch "$RUN/mariadb.started"
        for _ in $(seq 60); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
    fi
    mysql -e "CREATE USER IF NOT EXISTS 'misalio'@'127.0.0.1' IDENTIFIED BY 'misalio';
              CREATE USER IF NOT EXISTS 'misalio'@'localhost' IDENTIFIED BY 'misalio';
              CREATE DATABASE IF NOT EXISTS $DB CHARACTER SET utf8mb4;
              GRANT ALL ON $DB.* TO 'misalio'@'127.0.0.1'; GRANT ALL ON $DB.* TO 'misalio'@'localhost';"
    if [ -z "$(mysql -N -e "SHOW TABLES FROM $DB LIKE 'config'")" ]; then
        mysql "$DB" < "$ROOT/db/schema.sql"
        mysql "$DB" < "$ROOT/db/seed.sql"
    fi
}

reset_db() {
    mysql -e "DROP DATABASE IF EXISTS $DB"
    rm -rf "$SRC/data"
    start_db
}

start_site() {
    stop_site
    mkdir -p "$RUN/nginx"
    cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    uwsgi_temp_path $RUN/nginx/uwsgi;
    scgi_temp_path $RUN/nginx/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            root $SRC;
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    (cd "$SRC" && nohup fastcgi-mono-server4 /applications=/:"$SRC"/ /socket=tcp:127.0.0.1:"$FASTCGI_PORT" \
        </dev/null >"$RUN/fastcgi.log" 2>&1 &)
    nginx -c "$RUN/nginx.conf" </dev/null >/dev/null 2>&1
    for _ in $(seq 120); do
        curl -sf -m 30 -o /dev/null "http://127.0.0.1:$PORT/Other/SiteMap.gspx" && break
        sleep 1
    done
    echo "The site is at http://127.0.0.1:$PORT/Main.gspx (stop it with ./site.sh stop)"
}

stop_site() {
    [ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
    pkill -f "fastcgi-mono-server4.exe /applications=/:$SRC/ " 2>/dev/null || true
    rm -f "$RUN/nginx.pid"
}

stop() {
    stop_site
    if [ -f "$RUN/mariadb.started" ]; then
        mysqladmin shutdown 2>/dev/null || true
        rm -f "$RUN/mariadb.started"
    fi
}

case "${1:-}" in
    start) install; build; start_db; start_site ;;
    stop) stop ;;
    test)
        install; build; stop; start_db; reset_db; start_site
        trap stop EXIT
        status=0
        SITE_URL="http://127.0.0.1:$PORT" mono "$XUNIT" "$ROOT/tests/bin/Tests.dll" -parallel none -noshadow \
            -xml "$RUN/results.xml" || status=$?
        python3 -c "import sys, xml.etree.ElementTree as t; a = t.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))" "$RUN/results.xml"
        exit $status ;;
    *) echo "usage: $0 start|stop|test"; exit 2 ;;
esac

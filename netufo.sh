#!/usr/bin/env bash
# NetUFO's one script.
#   bash netufo.sh install   the Debian packages and the build (run by the others; needs root)
#   bash netufo.sh start     PostgreSQL with a fresh schema, the SQL Server stand-in and the site; Ctrl-C stops them
#   bash netufo.sh test      the same, then the tests; stops everything and exits with the tests' code
set -euo pipefail
ROOT=$(cd "$(dirname "$0")" && pwd)
SITE=$ROOT/NetUFO.View
RUN=${TMPDIR:-/tmp}/netufo
PORT=${NETUFO_PORT:-8080}
# The stand-in listens on the port that the site's ConnectionString names.
TDS_PORT=$(sed -n 's/.*Data Source=127\.0\.0\.1,\([0-9]*\);.*/\1/p' "$SITE/Web.config")
export MONO_EVENTLOG_TYPE=local:$RUN/eventlog

install() {
	local packages="mono-complete mono-fastcgi-server4 nginx-light postgresql curl"
	if ! dpkg -s $packages >/dev/null 2>&1; then
		apt-get update
		DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
	fi
	dotnet build "$SITE" -nologo -v q
	dotnet build "$ROOT/example" -nologo -v q
	dotnet build "$ROOT/stubs/TdsServer" -nologo -v q
}

stop() {
	[ -f "$RUN/nginx.pid" ] && nginx -c "$RUN/nginx.conf" -s stop 2>/dev/null || true
	jobs -p | xargs -r kill 2>/dev/null || true
}

up() {
	install
	stop
	rm -rf "$RUN" && mkdir -p "$RUN/eventlog"
	trap stop EXIT
	# PostgreSQL, with the netufo role and a fresh netufo database holding the schema
	local cluster
	cluster=$(ls /etc/postgresql | sort -V | tail -n 1)
	pg_ctlcluster "$cluster" main start 2>/dev/null || true
	runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<-SQL
		SELECT 'CREATE ROLE netufo LOGIN PASSWORD ''netufo''' WHERE NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'netufo')\gexec
		DROP DATABASE IF EXISTS netufo WITH (FORCE);
		CREATE DATABASE netufo OWNER netufo;
	SQL
	PGPASSWORD=netufo psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U netufo -d netufo -f "$ROOT/NetUFO.Controller/schema.sql"
	# the SQL Server stand-in, then the ASP.NET host behind nginx
	dotnet "$ROOT/stubs/TdsServer/bin/Debug/net10.0/TdsServer.dll" "$TDS_PORT" "Host=127.0.0.1;Port=5432" >"$RUN/tds.log" 2>&1 &
	fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9010 >"$RUN/fastcgi.log" 2>&1 &
	cat >"$RUN/nginx.conf" <<-CONF
		pid $RUN/nginx.pid;
		error_log $RUN/nginx.log;
		events {}
		http {
			access_log off;
			server {
				listen 127.0.0.1:$PORT;
				root $SITE;
				index default.aspx;
				location / {
					include /etc/nginx/fastcgi_params;
					fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
					fastcgi_param PATH_INFO "";
					fastcgi_pass 127.0.0.1:9010;
				}
			}
		}
	CONF
	nginx -c "$RUN/nginx.conf"
	for _ in $(seq 120); do
		curl -sf -o /dev/null "http://127.0.0.1:$PORT/default.aspx" && return 0
		sleep 1
	done
	echo "the site did not answer; see $RUN" >&2
	return 1
}

case "${1:-}" in
	install) install ;;
	start)
		up
		echo "NetUFO is at http://127.0.0.1:$PORT/ (Ctrl-C stops it)"
		wait ;;
	test)
		up
		NETUFO_URL=http://127.0.0.1:$PORT/ dotnet test "$ROOT/tests" -nologo ;;
	*) echo "usage: bash netufo.sh install|start|test" >&2; exit 2 ;;
esac

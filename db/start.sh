#!/usr/bin/env bash
# Starts a throwaway PostgreSQL cluster on 127.0.0.1:5432 (superuser appowner, trust authentication)
# with the admin database mimenia loaded from db/schema.sql. Run again, it stops that cluster and starts afresh.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/lanteria-pgsql
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
  # Debian's package would create and start its own cluster on port 5432: ask it not to.
  mkdir -p /etc/postgresql-common/createcluster.d
  echo "create_main_cluster = false" > /etc/postgresql-common/createcluster.d/lanteria.conf
  apt-get update && apt-get install -y postgresql
fi
bin=$(dirname "$(ls /usr/lib/postgresql/*/bin/initdb | tail -n 1)")
cd /tmp
if [ -f "$dir/postmaster.pid" ]; then runuser -u postgres -- "$bin/pg_ctl" -D "$dir" -m fast -w stop || true; fi
rm -rf "$dir"
mkdir -p "$dir"
chown postgres "$dir"
runuser -u postgres -- "$bin/initdb" -D "$dir" -U appowner --auth=trust -E UTF8 --locale=C >/dev/null
runuser -u postgres -- "$bin/pg_ctl" -D "$dir" -l "$dir/log" -o "-h 127.0.0.1 -p 5432 -k $dir" -w start
"$bin/createdb" -h 127.0.0.1 -U appowner mimenia
"$bin/psql" -h 127.0.0.1 -U appowner -d mimenia -v ON_ERROR_STOP=1 -q -f "$here/schema.sql"

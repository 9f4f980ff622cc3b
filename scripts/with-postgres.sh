#!/usr/bin/env bash
# Runs COMMAND... against a throwaway PostgreSQL cluster on 127.0.0.1 and removes it afterwards.
# Usage: scripts/with-postgres.sh dotnet test
set -uo pipefail

if [[ $# -eq 0 ]]; then
  echo "usage: $0 COMMAND..." >&2
  exit 2
fi

find_pg_bin() {
  ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1
}

PG_BIN=$(find_pg_bin)
if [[ -z $PG_BIN || ! -x $PG_BIN/initdb ]]; then
  echo "Installing PostgreSQL..." >&2
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null || exit 1
  PG_BIN=$(find_pg_bin)
fi

# A free port chosen by the kernel.
PORT=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1]); s.close()')
DATA_DIR=$(mktemp -d /tmp/rentapartment-pg.XXXXXX)
chown postgres: "$DATA_DIR"

as_postgres() { runuser -u postgres -- "$@"; }

cleanup() {
  as_postgres "$PG_BIN/pg_ctl" -D "$DATA_DIR/data" -m immediate stop >/dev/null 2>&1
  rm -rf "$DATA_DIR"
}
trap cleanup EXIT

as_postgres "$PG_BIN/initdb" -D "$DATA_DIR/data" -U postgres --auth=trust -E UTF8 >/dev/null || exit 1
as_postgres "$PG_BIN/pg_ctl" -D "$DATA_DIR/data" -l "$DATA_DIR/server.log" -w \
  -o "-c listen_addresses=127.0.0.1 -p $PORT -k $DATA_DIR" start >/dev/null || { cat "$DATA_DIR/server.log" >&2; exit 1; }

export ConnectionStrings__RentApartmentDb="Host=127.0.0.1;Port=$PORT;Username=postgres;Database=postgres"
"$@"
exit $?

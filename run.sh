#!/usr/bin/env bash
# ./run.sh test           builds everything and runs the tests
# ./run.sh start [DATA]   starts the plug-in in the iikoFront stand-in (commands on standard input)
# Both start a local PostgreSQL on the port of src/app.config when none answers there.
set -euo pipefail
cd "$(dirname "$0")"
PORT=$(grep -o 'Port=[0-9]*' src/app.config | cut -d= -f2)

start_postgres() {
    local bin
    bin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
    if [ -z "$bin" ]; then
        apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
        bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
    fi
    "$bin/pg_isready" -q -h localhost -p "$PORT" && return
    local data="$PWD/.pgdata" as_postgres=()
    if [ "$(id -u)" = 0 ]; then
        # PostgreSQL refuses to run as root: it runs as the postgres user, who must reach its data
        as_postgres=(runuser -u postgres --)
        runuser -u postgres -- test -x "$PWD" || data="${TMPDIR:-/tmp}/selletor-pgdata"
        mkdir -p "$data" && chown postgres "$data"
    fi
    [ -f "$data/PG_VERSION" ] || "${as_postgres[@]}" "$bin/initdb" -D "$data" -U postgres -E UTF8 --auth=trust >/dev/null
    "${as_postgres[@]}" "$bin/pg_ctl" -D "$data" -l "$data/log" -w -o "-p $PORT -k /tmp" start >/dev/null
}

case "${1:-}" in
    test)
        start_postgres
        dotnet test tests/SelleTor.Tests
        ;;
    start)
        start_postgres
        dotnet build stubs/FrontHost -v q --nologo >&2
        dotnet stubs/FrontHost/bin/Debug/net10.0/FrontHost.dll "${2:-data}"
        ;;
    *)
        echo "usage: $0 test | start [DATA_FOLDER]" >&2
        exit 2
        ;;
esac

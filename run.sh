#!/usr/bin/env bash
# Starts the app on the device stand-in (stubs/Device), with the app's server (stubs/ApiServer) running
# in the background on 127.0.0.1 and every outside address of the app pointed at it.
#   ./run.sh                      the app (interactive; or pipe commands in: printf 'menu\nquit\n' | ./run.sh)
#   ./run.sh --example calendar   the calendar control's example page
# Settings (environment): EVTEREX_PORT (server port, default: the first free one from 5080),
# EVTEREX_DATA_DIR (the app's data folder), EVTEREX_SERVER_DATA (the server's data folder).
set -euo pipefail
cd "$(dirname "$0")"

data_home="${XDG_DATA_HOME:-$HOME/.local/share}"
server_pid=""

stop_server() {
    if [ -n "$server_pid" ] && kill -0 "$server_pid" 2>/dev/null; then
        kill -TERM -- "-$server_pid" 2>/dev/null || kill -TERM "$server_pid" 2>/dev/null || true
        for _ in $(seq 1 50); do
            kill -0 "$server_pid" 2>/dev/null || break
            sleep 0.1
        done
        kill -KILL -- "-$server_pid" 2>/dev/null || true
    fi
}
trap stop_server EXIT

port_in_use() {
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null
}

if [ -d stubs/ApiServer ]; then
    port="${EVTEREX_PORT:-}"
    if [ -z "$port" ]; then
        port=5080
        while port_in_use "$port"; do port=$((port + 1)); done
    fi
    server_data="${EVTEREX_SERVER_DATA:-$data_home/EVTEREX-server}"
    mkdir -p "$server_data"
    server_log="$server_data/server.log"

    if ! dotnet build stubs/ApiServer/ApiServer.csproj -nologo -v q >"$server_data/build.log" 2>&1; then
        cat "$server_data/build.log" >&2
        echo "run.sh: the server did not build" >&2
        exit 1
    fi
    # Its own process group, so the server and its children stop together at the end.
    setsid dotnet run --no-build --project stubs/ApiServer -- --urls "http://127.0.0.1:$port" --data "$server_data" >"$server_log" 2>&1 &
    server_pid=$!

    for _ in $(seq 1 300); do
        if port_in_use "$port"; then break; fi
        if ! kill -0 "$server_pid" 2>/dev/null; then
            cat "$server_log" >&2
            echo "run.sh: the server stopped at its start" >&2
            exit 1
        fi
        sleep 0.2
    done
    if ! port_in_use "$port"; then
        echo "run.sh: the server does not answer on port $port (log: $server_log)" >&2
        exit 1
    fi

    base="http://127.0.0.1:$port"
    export EVTEREX_API_URL="$base/1.0/"
    export EVTEREX_ADS_URL="$base/ads/"
    export EVTEREX_LEAD_URL="$base/lead/track.lead.php"
    export EVTEREX_SCREENSHOT_URL="$base/screenshot/"
    export EVTEREX_SENTRY_DSN="http://public@127.0.0.1:$port/1"
    echo "run.sh: server at $base (log: $server_log)" >&2
fi

build_log="$(mktemp)"
if ! dotnet build stubs/Device/Device.csproj -nologo -v q >"$build_log" 2>&1; then
    cat "$build_log" >&2
    rm -f "$build_log"
    echo "run.sh: the device did not build" >&2
    exit 1
fi
rm -f "$build_log"

set +e
dotnet run --no-build --project stubs/Device -- "$@"
status=$?
set -e
exit "$status"

#!/usr/bin/env bash
# Starts and stops the stand-ins for what the back end talks to: the FTP server (Debian's
# pyftpdlib) and the Zaldaro server (stubs/ZaldaroServer), both on 127.0.0.1.
#   bash stubs/stubs.sh start   # FTP on 62021 (user zaldaro, password zaldaro), Zaldaro stub on 62049
#   bash stubs/stubs.sh stop
#   bash stubs/stubs.sh status
# Environment: ZALDARO_FTP_ROOT (the FTP root both servers share, default /tmp/zaldaro-ftp),
# ZALDARO_STUBS_RUN (pid and log files, default /tmp/zaldaro-stubs).
set -u

here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
repo=$(dirname "$here")
ftp_root=${ZALDARO_FTP_ROOT:-/tmp/zaldaro-ftp}
run=${ZALDARO_STUBS_RUN:-/tmp/zaldaro-stubs}
ftp_port=62021
zaldaro_port=62049
project=$here/ZaldaroServer/ZaldaroServer.csproj
exe=$here/ZaldaroServer/bin/Debug/net48/ZaldaroServer.exe

alive() { [ -f "$run/$1.pid" ] && kill -0 "$(cat "$run/$1.pid")" 2>/dev/null; }
accepts() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

# launch NAME PORT COMMAND...: starts COMMAND in the background, records its pid, waits for PORT
launch() {
    local name=$1 port=$2; shift 2
    if alive "$name"; then
        echo "$name already running (pid $(cat "$run/$name.pid"))"
        return 0
    fi
    if accepts "$port"; then
        echo "port $port is taken by another process: cannot start $name" >&2
        return 1
    fi
    nohup "$@" </dev/null >"$run/$name.log" 2>&1 &
    echo $! >"$run/$name.pid"
    for _ in $(seq 1 300); do
        if accepts "$port"; then
            echo "$name started (pid $(cat "$run/$name.pid"), 127.0.0.1:$port, log $run/$name.log)"
            return 0
        fi
        if ! alive "$name"; then break; fi
        sleep 0.1
    done
    echo "$name did not come up on port $port; its log ($run/$name.log):" >&2
    tail -n 20 "$run/$name.log" >&2
    halt "$name"
    return 1
}

# halt NAME: stops the process recorded in NAME.pid (and only that one)
halt() {
    local name=$1 pid
    [ -f "$run/$name.pid" ] || return 0
    pid=$(cat "$run/$name.pid")
    if kill -0 "$pid" 2>/dev/null; then
        kill "$pid" 2>/dev/null
        for _ in $(seq 1 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
        kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
        echo "$name stopped (pid $pid)"
    fi
    rm -f "$run/$name.pid"
}

start() {
    mkdir -p "$run" "$ftp_root" || return 1
    if [ ! -f "$exe" ]; then
        echo "building $project"
        dotnet build "$project" -nologo -v quiet >"$run/build.log" 2>&1 || { tail -n 20 "$run/build.log" >&2; return 1; }
    fi
    launch ftp "$ftp_port" /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$ftp_port" -w -d "$ftp_root" -u zaldaro -P zaldaro \
        && launch zaldaro-server "$zaldaro_port" mono "$exe" --ftp-root "$ftp_root" --port "$zaldaro_port" \
        || { stop; return 1; }
}

stop() {
    halt zaldaro-server
    halt ftp
}

status() {
    local name rc=0
    for name in ftp zaldaro-server; do
        if alive "$name"; then echo "$name running (pid $(cat "$run/$name.pid"))"; else echo "$name not running"; rc=1; fi
    done
    return $rc
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    status) status ;;
    *) echo "usage: bash $0 start|stop|status" >&2; exit 2 ;;
esac

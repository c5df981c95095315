#!/usr/bin/env bash
# Starts what the program needs on this machine and prints the stand-in's process id:
# the real Firebird server (Debian firebird3.0-server, started without systemd) unless it already
# listens on 127.0.0.1:3050, and the SQL Server stand-in (stubs/SqlServerStandIn, built) on
# 127.0.0.1:1433 with a new SQLite file holding the ZATLAS schema and the scripts given.
# Usage: stubs/servers.sh SQLITE_FILE [SCRIPT.sql ...]
set -e
cd "$(dirname "$0")/.."
listens() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if ! listens 3050; then
    mkdir -p /run/firebird3.0 && chown firebird:firebird /run/firebird3.0
    su -s /bin/sh firebird -c '/usr/sbin/fbguard -daemon -forever'
fi
rm -f "$1"
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll "$1" GARRAVIA.CS.ZATLAS.SST.GDI/sql/zatlas.sql "${@:2}" >"$1.log" 2>&1 &
echo $!
for i in $(seq 100); do
    if listens 1433 && listens 3050; then exit 0; fi
    sleep 0.2
done
echo "servers did not start: $(cat "$1.log")" >&2
exit 1

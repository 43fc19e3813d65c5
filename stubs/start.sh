#!/usr/bin/env bash
# Starts the stand-in club server (ClubServer, on 127.0.0.1:5080) and the FTP image store
# (Debian's python3-pyftpdlib serving ftp/, on 127.0.0.1:2121), then runs the app on the stand-in
# Android device, driven from standard input; both servers stop when the app ends.
# Arguments go to the app (--mock: the mock data store). Build the solution first.
cd "$(dirname "$0")/.."
Logging__LogLevel__Default=Warning dotnet stubs/ClubServer/bin/Debug/net10.0/ClubServer.dll --urls http://127.0.0.1:5080 >&2 &
server=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -u '<ftp-user>' -P '<ftp-password>' -d stubs/ftp >/dev/null 2>&1 &
ftp=$!
trap 'kill $server $ftp 2>/dev/null; wait $server $ftp 2>/dev/null' EXIT
for port in 5080 2121; do
  for try in $(seq 300); do
    (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
    [ $try = 300 ] && { echo "start.sh: nothing listens on port $port" >&2; exit 1; }
    sleep 0.1
  done
done
dotnet examples/Start/bin/Debug/net10.0/Start.dll "$@"

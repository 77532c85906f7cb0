#!/bin/sh
# Builds the service and checks its jobs as a user starts it, from folders other than the build's.
set -e
dotnet build src
dll=$PWD/src/bin/Debug/net10.0/administration-service.dll
url=http://127.0.0.1:5187
cd "$(mktemp -d)"; mkdir first second; cd first
dotnet "$dll" --urls $url > out &
pid=$!
trap 'kill $pid 2>/dev/null || :' EXIT
for i in $(seq 60); do grep -q "Scheduler .* started" out && break; sleep 1; done
grep -q "Starting web host" out
grep -q "Scheduler .* started" out
test "$(curl -s -o /dev/null -w '%{http_code}' $url)" = 401
cd ../second; code=0; dotnet "$dll" --urls $url > out || code=$?
test $code = 1
grep -q "Host terminated unexpectedly" logs/administration-service.log
kill -TERM $pid; code=0; wait $pid || code=$?
test $code = 0
echo passed

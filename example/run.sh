#!/usr/bin/env bash
# Builds the game and the example, starts the web service stand-in on 127.0.0.1:8080 (when
# stubs/PlaneService exists and nothing answers there yet), waits until it answers, runs the
# example with http_proxy pointing the game's hosts at it, passing on the arguments and standard
# input, and stops the service it started at the end. A service already running is used and left
# running.
set -e
cd "$(dirname "$0")/.."
build() { out=$(dotnet build "$1" -nologo -v q 2>&1) || { echo "$out" >&2; exit 1; }; }
answers() { (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null; }
build example
service=stubs/PlaneService
if [ -d "$service" ]; then
	if ! answers; then
		build "$service"
		dotnet "$service/bin/Debug/net10.0/PlaneService.dll" --urls http://127.0.0.1:8080 &
		pid=$!
		trap 'kill $pid 2>/dev/null' EXIT
		for i in $(seq 1 100); do
			answers && break
			sleep 0.1
		done
	fi
	export http_proxy=http://127.0.0.1:8080
fi
dotnet example/bin/Debug/net10.0/Example.dll "$@"

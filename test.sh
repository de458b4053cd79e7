#!/usr/bin/env bash
# Builds the library and runs all its tests against the DynamoDB stand-in (dynalite, stubs/),
# starting the stand-in on 127.0.0.1:$DYNAMODB_PORT (default 4567) when nothing listens there.
set -eu
cd "$(dirname "$0")"
port="${DYNAMODB_PORT:-4567}"
export DYNAMODB_ENDPOINT="http://127.0.0.1:$port"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; }
if ! listening; then
  node stubs/node_modules/dynalite/cli.js --host 127.0.0.1 --port "$port" --createTableMs 0 --deleteTableMs 0 &
  standin=$!
  trap 'kill $standin' EXIT
  for _ in $(seq 50); do listening && break; sleep 0.2; done
fi
dotnet test tests

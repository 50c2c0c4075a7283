#!/usr/bin/env bash
# Builds and runs the tests on a clean checkout: starts the database stand-in (db/start.sh),
# which loads the schema, then runs dotnet test from the root. Extra arguments go to dotnet test.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
eval "$("$root/db/start.sh")"
export ORACLE_STANDIN
cd "$root"
dotnet test "$@"

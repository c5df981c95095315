#!/usr/bin/env bash
# Builds everything and runs all tests, with Firebird and the SQL Server stand-in started here.
set -e
cd "$(dirname "$0")"
dotnet build GARRAVIA.sln --nologo -v q
pid=$(stubs/servers.sh "$(mktemp -d)/zatlas.sqlite")
trap 'kill $pid' EXIT
dotnet test GARRAVIA.sln --no-build --nologo

#!/usr/bin/env bash
# Starts the site (scripts/start.sh), then runs the tests in tests/ against it over HTTP.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/scripts/start.sh"
dotnet test "$root/tests/Belnenix.Tests.csproj" -nologo

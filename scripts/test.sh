#!/usr/bin/env bash
# Installs what is missing, builds, starts the service with its stand-ins and runs the tests against it over HTTP.
set -euo pipefail
cd "$(dirname "$0")/.."
trap 'bash scripts/stop.sh' EXIT
bash scripts/start.sh --background
dotnet test tests/BradaBex.Tests/BradaBex.Tests.csproj -nologo -v q --logger "console;verbosity=minimal"

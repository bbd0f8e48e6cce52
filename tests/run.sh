#!/usr/bin/env bash
# Builds every part and runs all the tests, starting what they need (see README.md).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Pegasus.slnx -nologo -v q
xvfb-run -a dotnet test Pegasus.slnx --no-build -nologo

#!/usr/bin/env bash
# Builds every part and runs all the tests, starting what they need (see README.md).
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/SqlServerOnMariaDb/start-mariadb.sh
# Mono keeps the registry and the event log in folders of their own for the tests.
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
export MONO_EVENTLOG_TYPE="${MONO_EVENTLOG_TYPE:-local:$(mktemp -d)}"
# Mono's thread pool raises its cap too late in the test host, where the test framework keeps
# threads busy before the service under test sets its floor: start it with ten threads a CPU.
export MONO_THREADS_PER_CPU="${MONO_THREADS_PER_CPU:-10}"
dotnet build Pegasus.slnx -nologo -v q
log=$(mktemp)
xvfb-run -a dotnet test Pegasus.slnx --no-build -nologo | tee "$log"
# The plain closing line: "N passed, N failed".
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\),.*/\2 passed, \1 failed/p' "$log" | tail -1

#!/bin/bash
# Builds the solution and runs every test; starts MariaDB and ActiveMQ first.
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/db.sh
bash scripts/activemq.sh
dotnet build IXREMEX.sln
dotnet test IXREMEX.sln --no-build -m:1

#!/usr/bin/env bash
# Démarre le PostgreSQL local des tests, puis construit et passe les tests.
set -e
cd "$(dirname "$0")/.."
command -v pg_ctlcluster >/dev/null || (apt-get update && apt-get install -y postgresql)
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -c \"ALTER USER postgres PASSWORD 'postgres'\""
dotnet test tests/QUATEVIA.API.PP.Tests

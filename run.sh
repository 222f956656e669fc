#!/usr/bin/env bash
# ./run.sh test   prepares MariaDB, builds and runs the tests
# ./run.sh start  prepares MariaDB and starts the server with src/App.config
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mariadbd >/dev/null && [ ! -x /usr/sbin/mariadbd ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS tinyserver; CREATE USER IF NOT EXISTS 'tinyserver'@'%' IDENTIFIED BY 'tinyserver'; GRANT ALL ON tinyserver.* TO 'tinyserver'@'%';"
mariadb tinyserver < src/schema.sql
case "${1:-}" in
  test) dotnet test tests ;;
  start) dotnet run --project src ;;
  *) echo "usage: ./run.sh test|start"; exit 2 ;;
esac

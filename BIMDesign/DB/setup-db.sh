#!/usr/bin/env bash
# Starts MariaDB if it is not answering, creates the database and user of milavan.BIMDesign.config
# and loads schema.sql. Runs as root; safe to run again.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
cs="$(grep '^ConnectionString=' "$here/../milavan.BIMDesign.config" | cut -d= -f2-)"
val() { tr ';' '\n' <<<"$cs" | grep -i "^$1=" | cut -d= -f2-; }
db="$(val Database)"; user="$(val 'User ID')"; pass="$(val Password)"
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
  mysqladmin ping --silent >/dev/null || { echo "MariaDB did not start" >&2; exit 1; }
fi
mysql <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pass';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pass';
GRANT ALL ON \`$db\`.* TO '$user'@'localhost', '$user'@'127.0.0.1';
SQL
mysql "$db" < "$here/schema.sql"
echo "database $db ready"

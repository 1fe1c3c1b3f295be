#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1:3306 in the service's time zone (when it is not running yet) and creates the
# database BradaBex afresh from db/*.sql, with the user the SQL Server stand-in logs in as.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
  (mysqld_safe --user=mysql --bind-address=127.0.0.1 --port=3306 --default-time-zone=+03:00 >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -uroot <<'SQL'
SET GLOBAL time_zone = "+03:00";
SET GLOBAL max_connections = 2000;
DROP DATABASE IF EXISTS BradaBex;
CREATE DATABASE BradaBex CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'bradabex'@'localhost' IDENTIFIED BY 'bradabex';
CREATE USER IF NOT EXISTS 'bradabex'@'%' IDENTIFIED BY 'bradabex';
GRANT ALL ON *.* TO 'bradabex'@'localhost';
GRANT ALL ON *.* TO 'bradabex'@'%';
SQL
for f in db/*.sql; do mysql -uroot BradaBex < "$f"; done

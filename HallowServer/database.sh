#!/usr/bin/env bash
# Installs MariaDB when it is absent, starts it, loads arena.sql and lets root@localhost log in
# over TCP with the empty password that the server's Init settings hold.
set -e
cd "$(dirname "$0")"
if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
service mariadb start
mariadb < arena.sql
mariadb -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('')"

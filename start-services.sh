#!/bin/bash
# Starts what the project needs on this machine, each only if it isn't up yet: MariaDB on
# 127.0.0.1:3306 with the database and user that hibernate.cfg.xml names, and the stand-in
# campus directory of stubs/ldap on 127.0.0.1:389, reached as ldap.campus.example.
set -e
cd "$(dirname "$0")"
state=/var/lib/assetman
mkdir -p $state

grep -q "ldap.campus.example" /etc/hosts || echo "127.0.0.1 ldap.campus.example" >> /etc/hosts

if ! mariadb --protocol=tcp -h127.0.0.1 -uassetman -passetman -e "select 1" assetman >/dev/null 2>&1; then
    if ! mariadb-admin --socket=$state/mysqld.sock ping >/dev/null 2>&1; then
        [ -d $state/mysql ] || mariadb-install-db --datadir=$state/mysql --user=root >$state/mysql-install.log 2>&1
        setsid mariadbd --datadir=$state/mysql --user=root --bind-address=127.0.0.1 --port=3306 \
            --socket=$state/mysqld.sock --pid-file=$state/mysqld.pid --skip-name-resolve \
            >$state/mysqld.log 2>&1 < /dev/null &
        for i in $(seq 60); do mariadb-admin --socket=$state/mysqld.sock ping >/dev/null 2>&1 && break; sleep 1; done
    fi
    mariadb --socket=$state/mysqld.sock -e "CREATE DATABASE IF NOT EXISTS assetman;
        CREATE USER IF NOT EXISTS 'assetman'@'%' IDENTIFIED BY 'assetman';
        GRANT ALL ON assetman.* TO 'assetman'@'%';"
fi

if ! ldapsearch -x -H ldap://127.0.0.1 -b dc=campus,dc=example -s base >/dev/null 2>&1; then
    rm -rf $state/ldap && mkdir -p $state/ldap
    slapadd -q -f stubs/ldap/slapd.conf -l stubs/ldap/campus.ldif
    slapd -f stubs/ldap/slapd.conf -h ldap://127.0.0.1:389/
    for i in $(seq 30); do ldapsearch -x -H ldap://127.0.0.1 -b dc=campus,dc=example -s base >/dev/null 2>&1 && break; sleep 1; done
fi
echo "MariaDB and the campus directory are up."

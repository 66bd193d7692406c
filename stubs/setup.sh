#!/bin/bash
# Sets up this machine for the stand-ins (see README): Mono, unixODBC, MariaDB and the
# Access stand-in driver registered as "Microsoft Access Driver (*.mdb)". Safe to run again.
set -e
here=$(cd "$(dirname "$0")" && pwd)
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete unixodbc unixodbc-dev odbc-mariadb mariadb-server gcc
odbcdir=/usr/lib/$(gcc -print-multiarch)/odbc
gcc -shared -fPIC -o /usr/local/lib/libaccess_standin.so "$here/access_driver.c" \
    -Wl,--no-as-needed -L"$odbcdir" -l:libmaodbc.so -Wl,-rpath,"$odbcdir" -ldl
printf '[Microsoft Access Driver (*.mdb)]\nDescription=Access stand-in over MariaDB\nDriver=/usr/local/lib/libaccess_standin.so\n' \
    | odbcinst -i -d -r
# A DSN on the MariaDB ODBC driver stands in for a SQL Server DSN.
printf '[SqlServerStandIn]\nDescription=Stands in for a SQL Server DSN\nDriver=MariaDB Unicode\nServer=localhost\n' \
    | odbcinst -i -s -l -r
service mariadb start
mysql -e "CREATE USER IF NOT EXISTS 'standin'@'localhost'; GRANT ALL ON *.* TO 'standin'@'localhost'"

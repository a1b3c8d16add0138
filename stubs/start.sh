#!/usr/bin/env bash
# Starts what the program needs on this machine, leaving running what already runs:
#  - a private MariaDB (stand-in for SQL Server): 127.0.0.1:3307, database report, user report/report,
#    lower_case_table_names=1, utf8mb4, schema from db/schema.sql;
#  - the stand-in services (stubs/Services): HTTP on 127.0.0.1:18080 (SMS gateway, group-chat robot,
#    fever-info server, WeChat API, data-sync API) and SMTP with STARTTLS on 127.0.0.1:587, with a
#    certificate made here and trusted by Mono's store.
# Everything it keeps is under $COMPANYSERVER_RUN (default /tmp/companyserver); what the services
# receive is in its services/ folder.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="$(dirname "$here")"
run="${COMPANYSERVER_RUN:-/tmp/companyserver}"
mkdir -p "$run"
sql() { mariadb --socket="$run/mysqld.sock" -uroot "$@"; }

if ! mariadb-admin --socket="$run/mysqld.sock" -uroot ping >/dev/null 2>&1; then
  cat > "$run/my.cnf" <<CNF
[mysqld]
datadir=$run/db
socket=$run/mysqld.sock
pid-file=$run/mysqld.pid
port=3307
bind-address=127.0.0.1
user=root
lower_case_table_names=1
character-set-server=utf8mb4
collation-server=utf8mb4_general_ci
skip-log-bin
CNF
  [ -d "$run/db/mysql" ] || mariadb-install-db --defaults-file="$run/my.cnf" --user=root >"$run/install-db.log" 2>&1
  nohup mariadbd --defaults-file="$run/my.cnf" --user=root >"$run/mariadb.log" 2>&1 &
  for _ in $(seq 60); do
    mariadb-admin --socket="$run/mysqld.sock" -uroot ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
sql <<SQL
CREATE DATABASE IF NOT EXISTS report CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS 'report'@'127.0.0.1' IDENTIFIED BY 'report';
CREATE USER IF NOT EXISTS 'report'@'localhost' IDENTIFIED BY 'report';
GRANT ALL ON report.* TO 'report'@'127.0.0.1';
GRANT ALL ON report.* TO 'report'@'localhost';
SQL
sql report < "$root/db/schema.sql"

if ! curl -s -o /dev/null "http://127.0.0.1:18080/"; then
  if [ ! -f "$run/smtp.pfx" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
      -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$run/smtp.key" -out "$run/smtp.pem" 2>/dev/null
    openssl pkcs12 -export -inkey "$run/smtp.key" -in "$run/smtp.pem" -out "$run/smtp.pfx" -passout pass: \
      -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  fi
  # Mono's user store keeps a certificate trusted before for localhost (made by an earlier run
  # whose folder is gone); under the same name it would still be picked, so only this one stays.
  for f in "$HOME"/.config/.mono/certs/Trust/* "$HOME"/.config/.mono/new-certs/Trust/*; do
    { openssl x509 -in "$f" -noout -subject || openssl x509 -inform der -in "$f" -noout -subject; } 2>/dev/null \
      | grep -q "CN *= *localhost$" && rm -f "$f"
  done
  cert-sync --quiet --user "$run/smtp.pem" >/dev/null
  dotnet build -v q -nologo "$here/Services/Services.csproj" >"$run/services-build.log"
  nohup mono "$here/Services/bin/Debug/net48/StandInServices.exe" "$run/services" 18080 587 "$run/smtp.pfx" \
    "${WECHAT_APPID:-wx-stand-in-app}" "${WECHAT_SECRET:-wx-stand-in-secret}" "${FEVER_KEY:-AES_KEY_16_CHARS}" \
    >"$run/services.log" 2>&1 &
  for _ in $(seq 30); do
    curl -s -o /dev/null "http://127.0.0.1:18080/" && break
    sleep 1
  done
  curl -s -o /dev/null "http://127.0.0.1:18080/" || { cat "$run/services.log"; exit 1; }
fi
echo "MariaDB on 127.0.0.1:3307 and stand-in services on 127.0.0.1:18080 (SMTP 587) are running; data in $run"

#!/usr/bin/env bash
# Starts the site on http://127.0.0.1:8080/ : installs the Debian packages it lacks, starts MariaDB and loads db/,
# builds src/, starts the stand-ins in stubs/ (SMS gateway on 127.0.0.1:8025, mail server on localhost:8587),
# mono-fastcgi-server4 on 127.0.0.1:9100 and nginx in front of it. Run it again to restart everything.
# Run-time files go to .run/: sms_outbox.jsonl (the SMS messages sent), maildir/ (the mails sent), logs.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/.run
mkdir -p "$run"

packages="mono-devel mono-fastcgi-server4 libmono-system-web-mvc3.0-cil libmono-system-web-http4.0-cil
  libmono-microsoft-web-infrastructure1.0-cil ca-certificates-mono nginx mariadb-server python3-aiosmtpd openssl curl"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

mariadb-admin ping >/dev/null 2>&1 || service mariadb start
for f in schema procedures seed; do mariadb < "$root/db/$f.sql"; done

dotnet build "$root/src/Belnenix.csproj" -nologo -v q

# the mail server's self-signed certificate, made once a machine and trusted by Mono through ca-certificates-mono
crt=/usr/local/share/ca-certificates/belnenix-smtp.crt key=/etc/ssl/private/belnenix-smtp.key
if [ ! -f "$crt" ] || [ ! -f "$key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$key" -out "$crt" 2>/dev/null
  update-ca-certificates >/dev/null 2>&1
fi

start() { # name, command...: stops the one started before, then starts it in the background
  local name=$1; shift
  if [ -f "$run/$name.pid" ]; then kill "$(cat "$run/$name.pid")" 2>/dev/null || true; sleep 1; fi
  setsid nohup "$@" >"$run/$name.log" 2>&1 < /dev/null &
  echo $! > "$run/$name.pid"
}
start sms /usr/bin/python3 "$root/stubs/sms_gateway.py" 127.0.0.1 8025 "$run/sms_outbox.jsonl"
# the sender accounts and passwords that MailLib's caller and SendTempPassword log in with
start smtp /usr/bin/python3 "$root/stubs/smtp_server.py" localhost 8587 "$run/maildir" "$crt" "$key" \
  'sender@mailer.example:<MAIL_PASSWORD>' 'sender@mailer.example:<SMTP_PASSWORD>'
start fastcgi fastcgi-mono-server4 --applications=/:"$root/src" --socket=tcp:127.0.0.1:9100

cat > "$run/nginx.conf" <<NGINX
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx_error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9100;
        }
    }
}
NGINX
if [ -f "$run/nginx.pid" ] && kill -0 "$(cat "$run/nginx.pid")" 2>/dev/null; then
  nginx -c "$run/nginx.conf" -s reload
else
  nginx -c "$run/nginx.conf"
fi

for i in $(seq 1 90); do
  if curl -sf "http://127.0.0.1:8080/App/Get_AppVersionCheck?os_type=android" >/dev/null; then
    echo "site up on http://127.0.0.1:8080/"
    exit 0
  fi
  sleep 2
done
echo "the site did not answer; see $run/fastcgi.log and $run/nginx_error.log" >&2
exit 1

#!/usr/bin/env bash
# Starts the mail server that receives the error reports (ReportUtils.SendErrorReport): Debian's
# exim4 on 127.0.0.1:587 with STARTTLS and the login reports / reports-secret, delivering every
# message to the Maildir /var/mail/dorvilor-reports. The first run makes a certificate for
# "localhost" and adds it to the system's and Mono's trusted certificates. Needs root.
set -euo pipefail
cd "$(dirname "$0")"
conf=/etc/dorvilor/mail/exim.conf
mkdir -p /etc/dorvilor/mail /var/spool/dorvilor-mail/log /var/mail/dorvilor-reports/{new,cur,tmp}
install -m 0644 exim.conf "$conf"
grep -qx "$conf" /etc/exim4/trusted_configs 2>/dev/null || echo "$conf" >> /etc/exim4/trusted_configs
if [ ! -f /etc/dorvilor/mail/cert.pem ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout /etc/dorvilor/mail/key.pem -out /etc/dorvilor/mail/cert.pem 2> /dev/null
  cp /etc/dorvilor/mail/cert.pem /usr/local/share/ca-certificates/dorvilor-mail.crt
  update-ca-certificates > /dev/null 2>&1 # its mono-keystore hook (ca-certificates-mono) runs cert-sync
fi
chown Debian-exim:Debian-exim /etc/dorvilor/mail/key.pem /var/spool/dorvilor-mail /var/spool/dorvilor-mail/log /var/mail/dorvilor-reports /var/mail/dorvilor-reports/{new,cur,tmp}
chmod 0600 /etc/dorvilor/mail/key.pem
if [ -f /var/spool/dorvilor-mail/exim.pid ] && kill -0 "$(cat /var/spool/dorvilor-mail/exim.pid)" 2> /dev/null; then exit 0; fi
exim4 -C "$conf" -bd -q1m

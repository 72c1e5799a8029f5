#!/bin/bash
# Installs the Debian packages IXREMEX needs (Mono, MVC 3 for Mono, MariaDB, ActiveMQ, nginx, fastcgi-mono-server4).
set -euo pipefail
packages="mono-complete mono-4.0-service libmono-system-web-mvc3.0-cil libmono-system-web-razor2.0-cil
  libmono-system-web-webpages2.0-cil libmono-microsoft-web-infrastructure1.0-cil mariadb-server activemq
  nginx-light mono-fastcgi-server4"
missing=()
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
fi

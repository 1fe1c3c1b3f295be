#!/usr/bin/env bash
# Installs from Debian's packages what the service and its stand-ins need when it is missing:
# Mono (the service runs on .NET Framework 4.8 under it), MariaDB, the SMTP receiver aiosmtpd.
set -euo pipefail
need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -e /usr/lib/libgdiplus.so ] || [ -e /usr/lib/libgdiplus.so.0 ] || need+=(libgdiplus)
command -v mysqld >/dev/null || [ -x /usr/sbin/mysqld ] || need+=(mariadb-server)
/usr/bin/python3 -c "import aiosmtpd" 2>/dev/null || need+=(python3-aiosmtpd)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

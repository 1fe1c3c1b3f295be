#!/usr/bin/env bash
# Starts the service with all it needs: MariaDB with the database built afresh from db/, the SQL Server
# stand-in (stubs/SqlServer), the SMS gateway stand-in (stubs/sms), the SMTP receiver (aiosmtpd), then the
# service itself under Mono at http://127.0.0.1:8080/Service.svc/.
# Runs until stopped (Ctrl-C); with --background it returns once the service answers (scripts/stop.sh stops all).
set -euo pipefail
cd "$(dirname "$0")/.."
bash scripts/setup.sh
bash scripts/stop.sh
bash scripts/mariadb.sh
dotnet build -v q -nologo src/BradaBex.csproj
dotnet build -v q -nologo stubs/SqlServer/SqlServer.csproj
rm -rf run/mail
mkdir -p run/mail/tmp run/mail/new run/mail/cur run/Documents/Logos
: > run/sms.jsonl
: > run/pids
launch() { local log=$1; shift; nohup setsid "$@" > "run/$log.log" 2>&1 & echo $! >> run/pids; }
launch sqlserver dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 "Server=127.0.0.1;Port=3306;User ID=bradabex;Password=bradabex;Database=BradaBex;Pooling=false"
launch sms /usr/bin/python3 stubs/sms/sms_gateway.py 8091 run/sms.jsonl
launch mail /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox run/mail
export TZ=Africa/Nairobi MONO_IOMAP=all
# As IIS starts a new worker process when the old one dies, the service is started again whenever mono exits.
launch service bash -c 'while :; do mono src/bin/Debug/net48/BradaBex.exe; sleep 1; done'
for i in $(seq 1 60); do
  curl -sf "http://127.0.0.1:8080/Service.svc/GetData?value=1" >/dev/null && break
  sleep 1
done
curl -sf "http://127.0.0.1:8080/Service.svc/GetData?value=1" >/dev/null || { cat run/service.log; exit 1; }
echo "BradaBex service at http://127.0.0.1:8080/Service.svc/ (logs in run/)"
if [ "${1:-}" != "--background" ]; then
  trap 'bash scripts/stop.sh' INT TERM
  wait
fi

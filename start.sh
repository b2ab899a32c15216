#!/usr/bin/env bash
# Starts the stand-in trainer and QUARIRIX on this machine.
# QUARIRIX runs from its output folder, where the Windows paths of the code resolve under
# MONO_IOMAP=all: C:\QUARIRIX\... becomes the folder C:/QUARIRIX/... made here, and the
# backslash paths beside QUARIRIX.exe (data, TEMP) become its subfolders.
# Without a display it runs under Xvfb on :99 (screenshot: import -display :99 -window root x.png).
# The trainer stays in the foreground: type rider commands (rpm 90, speed 30, hr 140, key +, quit).
set -e
cd "$(dirname "$0")"
dotnet build QUARIRIX.slnx -v q -nologo >/dev/null
out=002_QUARIRIX/bin/Debug/net48
trainer="$PWD/stubs/trainer/bin/Debug/net48/trainer.exe"
web="$PWD/stubs/web/bin/Debug/net48/web.exe"
cd "$out"
mkdir -p C:/QUARIRIX/QUARIRIX/AlvoZo C:/QUARIRIX/QUARIRIX/MagDays "C:/QUARIRIX/LOG/$(date +%-d_%-m)" data TEMP
export MONO_IOMAP=all
if [ -z "$DISPLAY" ]; then
  Xvfb :99 -screen 0 1400x900x24 >/dev/null 2>&1 &
  xvfb=$!
  export DISPLAY=:99
  sleep 1
fi
mono "$web" --user "${WEB_USER:-demo}" --password "${WEB_PASSWORD:-demo}" --port 8118 --data web-data >web.log 2>&1 &
web_pid=$!
http_proxy=http://127.0.0.1:8118 mono QUARIRIX.exe &
app=$!
mono "$trainer" --name "${TRAINER_NAME:-MD-TEST01}" --table GDATA30J.txt "$@" || true
kill $app $web_pid ${xvfb:-} 2>/dev/null || true

#!/usr/bin/env bash
# Starts the product on this machine: the PBX stand-in, the machine-wide settings an installer would
# write, and the listener (DorvilorNotifications.exe) under X with a tray host.
#   ./start.sh         Settings opens first, then the tray icon
#   ./start.sh run     straight to the tray
# DISPLAY set: the listener uses that display; else Xvfb :99 is started with the trayer tray host.
# PBX_PORT (8090) is the stand-in's port; DORVILOR_HOME (/var/lib/dorvilor) holds logs, temp and data.
# Error reports go to the local mail server that mailserver/start.sh sets up and starts (needs root).
# MAPI=1 puts the MapiUtils.exe stand-in into the app folder, so the listener uses the mail client's
# address book and journal through it; without it the listener keeps its internal contact book.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
port=${PBX_PORT:-8090}
home=${DORVILOR_HOME:-/var/lib/dorvilor}
app=$root/GarteTor/bin/Debug/net48/
dotnet build Dorvilor.slnx -nologo -v q > /dev/null
mkdir -p "$home/log" "$home/tmp" "$home/data"
cp "$root/stubs/SoftwareUpdater/bin/Debug/net48/SoftwareUpdater.exe" "$app"
if [ "${MAPI:-0}" = 1 ]; then cp "$root/stubs/MapiUtils/bin/Debug/net48/MapiUtils.exe" "$app"; else rm -f "$app/MapiUtils.exe"; fi

# Machine-wide settings (HKLM\SOFTWARE\Dorvilor and its OutlookPlugin key), in Mono's registry files.
regvalues() { # key dir, then name=value pairs
  local dir=/etc/mono/registry/LocalMachine/$1; shift
  mkdir -p "$dir"
  { echo "<values>"; for kv in "$@"; do printf '<value name="%s"\ntype="string">%s</value>\n' "${kv%%=*}" "${kv#*=}"; done; echo "</values>"; } > "$dir/values.xml"
}
regvalues software/dorvilor "ApiUrl=http://127.0.0.1:$port/" "CompanyUrl=http://127.0.0.1:$port"
regvalues software/dorvilor/outlookplugin "AppVersion=1.0.0" "InstallDir=$app" "LogDir=$home/log" "TmpDir=$home/tmp" "DataDir=$home/data" \
  CheckNewCallsPeriodSecs=3 CheckNewSmsPeriodSecs=5 CheckSoftwareUpdatesPeriodSecs=60 \
  ReportSmtpServer=localhost ReportSmtpPort=587 ReportUser=reports ReportPassword=reports-secret ReportFrom=dorvilor@localhost ReportTo=reports@localhost \
  NotifyOnIncomingCalls=1 NotifyOnOutlookOutgoingCalls=1 NotifyOnPhoneOutgoingCalls=1 NotifyOnSmsMessages=1 NotifyOnSoftwareUpdates=1 NotifyOnErrors=1

# The client IPC channel's name in Mono's machine.config (mono-ipc.sh).
bash "$root/mono-ipc.sh"

# The mail server that receives error reports (mailserver/start.sh).
bash "$root/mailserver/start.sh"

# The PBX stand-in, unless it already listens.
if ! curl -s -o /dev/null "http://127.0.0.1:$port/control/calls"; then
  mono "$root/stubs/pbx/bin/Debug/net48/PbxStandIn.exe" "$port" > "$home/log/pbx.log" 2>&1 &
  for _ in $(seq 50); do curl -s -o /dev/null "http://127.0.0.1:$port/control/calls" && break; sleep 0.2; done
fi

if [ -z "${DISPLAY:-}" ]; then
  # The tray host, and xdotool for the README's clicks, installed when missing as .ci/run does.
  dpkg -s trayer xdotool > /dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends trayer xdotool > /dev/null; }
  export DISPLAY=:99
  Xvfb :99 -screen 0 1280x800x24 > /dev/null 2>&1 &
  sleep 1
  trayer --edge bottom --align left --widthtype request --height 24 > /dev/null 2>&1 &
fi

export MONO_IOMAP=all
cd "$app"
exec mono DorvilorNotifications.exe "$@"

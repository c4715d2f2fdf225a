#!/bin/sh
# Starts the FirmwareUpdater here with its stand-ins: the update-server stand-in on
# 127.0.0.1:8765 (stubs/UpdateServer/serve.sh), the crash-report feedback server on 127.0.0.1:8766,
# the config that selects the update server in the application folder, the CamLoad description
# (CamLoadDevices.xml) and DBLoad.exe beside the program. No digital back is connected: under Mono a
# back's arrival is posted through Dispatcher.BeginInvoke, which Mono lacks.
# Build first (dotnet build GARTARO.slnx). The servers stop when the program ends.
root="$(cd "$(dirname "$0")/.." && pwd)"
out="$root/003_GARTARO/bin/Debug/net48"
app=/usr/share/IxdeVik/FirmwareUpdater   # Mono's CommonApplicationData + the program's folder
[ -f "$out/GARTARO.FirmwareUpdater.exe" ] || { echo "build first: dotnet build GARTARO.slnx"; exit 1; }

mkdir -p "$app"
cp "$root/stubs/UpdateServer/FirmwareUpdater.cfg" "$app/"
rm -f "$out/DBLoadState.xml"
sed -i 's#https://feedback.example/LogCrash.ashx#http://127.0.0.1:8766/LogCrash.ashx#' "$out/GARTARO.FirmwareUpdater.exe.config"

sh "$root/stubs/UpdateServer/serve.sh" 8765 >/tmp/update-server.log 2>&1 &
update_server=$!
python3 "$root/stubs/FeedbackServer/feedback_server.py" 8766 /tmp/feedback-reports >/tmp/feedback-server.log 2>&1 &
feedback_server=$!
trap 'kill $update_server $feedback_server 2>/dev/null' EXIT
sleep 1

cd "$out" && xvfb-run -a mono GARTARO.FirmwareUpdater.exe
echo "log: $app/FirmwareUpdater.log"

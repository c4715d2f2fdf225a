#!/bin/sh
# Stand-in for the firmware update server (stubs/UpdateServer): builds the packages, then serves
# them on http://127.0.0.1:8765/ (port: first argument) until stopped with Ctrl+C.
cd "$(dirname "$0")" || exit 1
python3 build.py out || exit 1
cd out && exec python3 -m http.server "${1:-8765}" --bind 127.0.0.1

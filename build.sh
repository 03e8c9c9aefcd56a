#!/usr/bin/env bash
# Builds FirmwareUpload. `./build.sh test` also runs the tests, `./build.sh run` starts the program;
# both first install what is missing (Debian's mono-complete, xvfb, xauth).
set -euo pipefail
cd "$(dirname "$0")"

if [ -n "${1:-}" ] && ! { command -v mono && command -v xvfb-run && command -v xauth && command -v python3; } >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb xauth python3 >/dev/null
fi

dotnet build -nologo -v q tests/FirmwareUpload.Tests

case "${1:-}" in
test)
    runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
    log=$(mktemp)
    rc=0
    xvfb-run -a mono "$runner" tests/FirmwareUpload.Tests/bin/Debug/net48/FirmwareUpload.Tests.dll -parallel none | tee "$log" || rc=$?
    # the summary again as "N passed, N failed"
    awk '/Total:/ { sub(/.*Total/, ""); split($0, n, /[^0-9]+/)
        print "tests: " n[2] - n[3] - n[4] - n[5] " passed, " n[3] + n[4] " failed, " n[5] " skipped" }' "$log"
    rm -f "$log"
    exit $rc
    ;;
run)
    # the board stand-in, listed as a USB serial port while the program runs
    python3 stubs/board.py --link /dev/ttyUSB9 --out /tmp/board-image.bin &
    trap "kill $!" EXIT
    sleep 1
    exe=src/FirmwareUpload/bin/Debug/net48/FirmwareUpload.exe
    if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
    ;;
esac

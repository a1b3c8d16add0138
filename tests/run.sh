#!/usr/bin/env bash
# Builds the program, its replacements and the tests, then runs the tests under Mono. Needs the
# database and stand-in services of stubs/start.sh and a display (xvfb-run). The tests marked
# Clock=10:00 run in a second pass with the clock set to 10:00:05 today (faketime).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q Tests.csproj
cd bin/Debug/net48
export MONO_IOMAP=all
mono xunit.console.exe Tests.dll -parallel none -notrait Clock=10:00
faketime -f "@$(date +%F) 10:00:05" mono xunit.console.exe Tests.dll -parallel none -trait Clock=10:00

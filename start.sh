#!/usr/bin/env bash
# Starts the program with its stand-ins: builds if needed, then runs it with mono
# (on the current display, or under xvfb-run where there is none).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TwitchSpeaker.csproj -v q -nologo
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  mono bin/Debug/Speaker.bot.exe "$@"
else
  xvfb-run -a mono bin/Debug/Speaker.bot.exe "$@"
fi

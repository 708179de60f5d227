#!/usr/bin/env bash
# Starts the program with its stand-ins: builds if needed, starts the stand-in server in the
# background with every outside address pointed at it, runs the program with mono (on the current
# display, or under xvfb-run where there is none), and stops the server when the program exits.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build TwitchSpeaker.csproj -v q -nologo
dotnet build stubs/Server/StubServer.csproj -v q -nologo
port="${STUB_PORT:-5599}"
export STUB_STATE="${STUB_STATE:-$PWD/stubs/Server/bin/state}"
dotnet stubs/Server/bin/Debug/StubServer.dll "$port" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
stub="127.0.0.1:$port"
export WELDERIA_URL="http://$stub/welderia/" CEREVOICE_URL="http://$stub/cerevoice/" MIDEMEX_URL="http://$stub/midemex/"
export TTSMONSTER_URL="http://$stub/ttsmonster/" TTSMONSTER_GENERATE_URL="http://$stub/ttsmonster/generateTTS"
export TWITCH_AUTH_URL="http://$stub/oauth2/" TWITCH_API_URL="http://$stub/helix/"
export TWITCH_CHAT_URL="ws://$stub/twitch-chat" TWITCH_EVENTSUB_URL="ws://$stub/eventsub" PUBSUB_URL="ws://$stub/pubsub"
export UPDATE_URL="http://$stub/updates/" TWITCH_REDIRECT_URL="http://127.0.0.1:8942/"
export STREAMLABS_URL="ws://$stub/streamlabs/socket.io/"
export STREAMELEMENTS_URL="ws://$stub/streamelements/socket.io/?EIO=3&transport=websocket"
export AUDIO_OUT_DIR="${AUDIO_OUT_DIR:-$PWD/bin/audio}"
export MONO_IOMAP=all
mkdir -p "$AUDIO_OUT_DIR"
if [ -n "${DISPLAY:-}" ]; then
  mono bin/Debug/Speaker.bot.exe "$@"
else
  xvfb-run -a mono bin/Debug/Speaker.bot.exe "$@"
fi

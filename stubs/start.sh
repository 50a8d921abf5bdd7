#!/usr/bin/env bash
# Starts the program with what it needs from stubs/ (see README): the stand-in server on 127.0.0.1,
# the virtual MIDI ports, the key hook's input FIFO and the simulator's output file, the WAV output
# and the toast log, all under one folder; under xvfb-run when there is no display. The stand-in
# server is stopped when the program ends. Arguments are passed on to the program.
set -u
top=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$top/App.sln" -nologo -v q >/dev/null || { echo "build failed: run dotnet build App.sln" >&2; exit 1; }
data=${CYVITRA_STANDIN_DIR:-$HOME/.cyvitra-standins}
export CYVITRA_SERVER_PORT=${CYVITRA_SERVER_PORT:-5099}
export CYVITRA_SERVER=${CYVITRA_SERVER:-http://127.0.0.1:$CYVITRA_SERVER_PORT}
export CYVITRA_SERVER_LOG=${CYVITRA_SERVER_LOG:-$data/server.log}
export CYVITRA_MIDI_DIR=${CYVITRA_MIDI_DIR:-$data/midi}
export CYVITRA_HOOK_EVENTS=${CYVITRA_HOOK_EVENTS:-$data/hook.in}
export CYVITRA_HOOK_OUTPUT=${CYVITRA_HOOK_OUTPUT:-$data/simulated.txt}
export CYVITRA_AUDIO_WAV=${CYVITRA_AUDIO_WAV:-$data/audio.wav}
export CYVITRA_TOAST_LOG=${CYVITRA_TOAST_LOG:-$data/toasts.log}
mkdir -p "$CYVITRA_MIDI_DIR"
# Two virtual inputs and two outputs on a first start.
if [ -z "$(ls -A "$CYVITRA_MIDI_DIR")" ]; then
    mkfifo "$CYVITRA_MIDI_DIR/Virtual In 1.in" "$CYVITRA_MIDI_DIR/Virtual In 2.in"
    touch "$CYVITRA_MIDI_DIR/Virtual Out 1.out" "$CYVITRA_MIDI_DIR/Virtual Out 2.out"
fi
[ -p "$CYVITRA_HOOK_EVENTS" ] || mkfifo "$CYVITRA_HOOK_EVENTS"
(cd "$top/stubs/Server/bin/Debug/net10.0" && exec dotnet CyviTra.StandInServer.dll) >"$data/server.out" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$CYVITRA_SERVER_PORT") 2>/dev/null && break; sleep 0.2; done
program="$top/001_App/bin/Debug/net10.0/CyviTra.Base.dll"
if [ -z "${DISPLAY:-}" ]; then
    xvfb-run -a -s "-screen 0 1280x800x24" dotnet "$program" "$@"
else
    dotnet "$program" "$@"
fi

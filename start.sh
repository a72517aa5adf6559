#!/usr/bin/env bash
# Starts the host with the plug-in loaded; it reads command lines from standard input:
#   ./start.sh < examples/load.txt
set -u
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update >&2 && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb >&2 || exit 1
fi
host=host/bin/Release/net48/Host.exe
if [ ! -f "$host" ]; then
    dotnet build host/Host.csproj -c Release -nologo -v:q -clp:ErrorsOnly >&2 || exit 1
fi
export MONO_IOMAP=all
exec xvfb-run -a mono "$host"

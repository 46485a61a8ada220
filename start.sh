#!/usr/bin/env bash
# The start: builds the example host and runs it, with the add-in, under Mono; on Xvfb (display
# :99) where there is no display. Each argument is one host action (see README.md).
set -e
cd "$(dirname "$0")"
dotnet build src/ExampleHost -nologo -v q "-clp:ErrorsOnly;NoSummary"
export MONO_IOMAP=all
host=src/ExampleHost/bin/Debug/net48/ExampleHost.exe
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$host" "$@"
fi
exec xvfb-run -n 99 -s "-ac -screen 0 1280x1024x24" mono "$host" "$@"

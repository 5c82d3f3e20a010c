#!/usr/bin/env bash
# Installs what LanleTo needs where it is missing (Debian packages, the en_US and it_IT locales;
# NuGet packages come with the build), then builds everything and runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null || [ ! -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] \
   || ! locale -a | grep -qi '^it_IT.utf8$'; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil libmono-sqlite4.0-cil xvfb locales \
    matchbox-window-manager
  sed -i 's/^# *\(en_US.UTF-8\|it_IT.UTF-8\)/\1/' /etc/locale.gen
  locale-gen
fi
if [ -z "${DISPLAY:-}" ]; then
  # Xvfb picks a free display and writes its number once it takes connections.
  xvfb_display=$(mktemp)
  Xvfb -displayfd 3 -screen 0 800x600x24 3>"$xvfb_display" >/dev/null 2>&1 &
  xvfb_pid=$!
  # Waits for it to end, so that a run started next does not lose its display to this one.
  trap "kill $xvfb_pid; wait $xvfb_pid || true" EXIT
  for i in $(seq 100); do [ -s "$xvfb_display" ] && break; sleep 0.1; done
  export DISPLAY=:$(cat "$xvfb_display")
fi
MONO_IOMAP=all LANG=en_US.UTF-8 dotnet test tests/LanleTo.Tests

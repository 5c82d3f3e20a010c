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
  n=98; while [ -e /tmp/.X$n-lock ]; do n=$((n + 1)); done
  Xvfb :$n -screen 0 800x600x24 >/dev/null 2>&1 &
  trap "kill $!" EXIT
  export DISPLAY=:$n
  for i in $(seq 100); do [ -S /tmp/.X11-unix/X$n ] && break; sleep 0.1; done
fi
MONO_IOMAP=all LANG=en_US.UTF-8 dotnet test tests/LanleTo.Tests

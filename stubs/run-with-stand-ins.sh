#!/usr/bin/env bash
# Runs a command (the tests) with the stand-in servers of stubs/StandIns started on 127.0.0.1 (and
# stopped after), and with stubs/hosts bound over /etc/hosts in a private mount namespace, so that the
# host names fixed in the library reach them. The machine's own /etc/hosts is never changed.
# Usage: bash stubs/run-with-stand-ins.sh COMMAND [ARGS...]   (as root: port 80, mount)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
if [ "${STANDINS_NAMESPACE:-}" != 1 ]; then
  STANDINS_NAMESPACE=1 exec unshare --mount --propagation private bash "$0" "$@"
fi
mount --bind "$here/hosts" /etc/hosts

# the stand-ins' folders (web/, uploads/, videos/) and the DynDNS account (user:password:host), for the tests too
export STANDINS=$(mktemp -d)
export DYNDNS_ACCOUNT=beaver:dam-builder:home.beaver.example
# Mono's registry (MimeHelper's content types) for this run only
export MONO_REGISTRY_PATH=$STANDINS/registry
# the ffmpeg stand-in, for FFmpegWrapper.ExePath
export FFMPEG_STANDIN=$here/ffmpeg

dotnet build "$here/StandIns/StandIns.csproj" -nologo -v q -o "$STANDINS/bin" > "$STANDINS/build.log" || { cat "$STANDINS/build.log"; exit 1; }
mono "$STANDINS/bin/StandIns.exe" "$STANDINS" "$DYNDNS_ACCOUNT" "$here/gameserver.txt" &
standins=$!
trap 'kill $standins; rm -rf "$STANDINS"' EXIT
until [ -e "$STANDINS/ready" ]; do kill -0 $standins; sleep 0.2; done
"$@"

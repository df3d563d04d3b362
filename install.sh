#!/usr/bin/env bash
# Installs what the project needs to build, run and test on Debian:
# Mono (runs the net48 program and tests), Firebird 3 embedded (CheckDB), ffmpeg and python3 (stubs/ffmpeg).
# unshare, mount and script run the tests (stubs/run-with-stand-ins.sh, BeaverSFV in a terminal).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends mono-complete firebird3.0-server-core libfbclient2 ffmpeg python3 \
  util-linux mount bsdutils

# FirebirdClient opens ServerType=1 (embedded) through a library named fbembed;
# Firebird 3's embedded engine is libfbclient.so.2 with its Engine12 plugin.
fbclient=$(ldconfig -p | awk '/libfbclient\.so\.2 /{found=$NF} END{print found}')
ln -sf "$fbclient" "$(dirname "$fbclient")/libfbembed.so"
ldconfig

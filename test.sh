#!/usr/bin/env bash
# Installs what the service and its tests need (Debian packages, edge-js), builds build/ and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
packages="mono-complete python3-zeroc-ice zeroc-ice-slice python3-pytest"
if ! dpkg -s $packages >/dev/null 2>&1; then
    sudo=""
    [ "$(id -u)" = 0 ] || sudo=sudo
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq $packages
fi
npm install --no-audit --no-fund
dotnet build Pomelo.slnx
/usr/bin/python3 -m pytest tests

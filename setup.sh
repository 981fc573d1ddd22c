#!/bin/bash
# Installs what the project needs on a fresh Debian machine (run as root, asks nothing).
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y mono-devel libgdiplus firebird3.0-server-core libfbclient2 fop libgsf-1-dev libssl-dev make gcc libmagic1
# Embedded Firebird: the client loads a library named fbembed (ServerType=1).
client=$(find /usr/lib -name 'libfbclient.so.2' | head -n 1)
ln -sf "$client" "$(dirname "$client")/libfbembed.so"
mkdir -p /tmp/firebird && chmod 777 /tmp/firebird

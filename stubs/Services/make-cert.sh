#!/usr/bin/env bash
# Stand-in servers' loopback certificate: made once with openssl for localhost and 127.0.0.1, kept in
# $PSEXPRESS_CERT_DIR (default ~/.psexpress-cert), and trusted on this machine (needs root).
set -euo pipefail
dir=${PSEXPRESS_CERT_DIR:-${HOME:-$(getent passwd "$(id -u)" | cut -d: -f6)}/.psexpress-cert}
mkdir -p "$dir"
if [ ! -f "$dir/loopback.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout "$dir/loopback.key" -out "$dir/loopback.crt" 2>/dev/null
fi
if ! cmp -s "$dir/loopback.crt" /usr/local/share/ca-certificates/psexpress-loopback.crt; then
  cp "$dir/loopback.crt" /usr/local/share/ca-certificates/psexpress-loopback.crt
  update-ca-certificates >/dev/null
fi

#!/usr/bin/env bash
# Makes the localhost certificate of the game's stand-in servers (stubs/GameServer) and makes this
# machine trust it: $GAME_CERT_DIR/localhost.pfx (default ~/.game-server-cert), then the system CA store.
set -eu
dir="${GAME_CERT_DIR:-$HOME/.game-server-cert}"
if [ ! -f "$dir/localhost.pfx" ]; then
  mkdir -p "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 \
    -keyout "$dir/localhost.key" -out "$dir/localhost.crt" \
    -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
    -addext "extendedKeyUsage=serverAuth" 2>/dev/null
  openssl pkcs12 -export -out "$dir/localhost.pfx" -inkey "$dir/localhost.key" -in "$dir/localhost.crt" -passout pass:
  echo "trust-cert: made $dir/localhost.pfx"
fi
target=/usr/local/share/ca-certificates/game-localhost.crt
if [ "$(id -u)" -ne 0 ]; then
  if ! cmp -s "$dir/localhost.crt" "$target" 2>/dev/null; then
    echo "trust-cert: not root, so $dir/localhost.crt is not added to the trusted certificates (run this script as root)"
  fi
  exit 0
fi
if ! cmp -s "$dir/localhost.crt" "$target" 2>/dev/null; then
  mkdir -p "$(dirname "$target")"
  cp "$dir/localhost.crt" "$target"
  update-ca-certificates >/dev/null 2>&1
  echo "trust-cert: this machine now trusts $dir/localhost.crt"
fi

#!/usr/bin/env bash
# The setting that points the library at the telemetry gateway stand-in (gateway.py), with no change to
# the library: maps the three gateway names to 127.0.0.1 in /etc/hosts, makes a self-signed certificate for
# them and adds it to the system's trusted certificates (Mono's store follows), then starts the collector.
# Its log is /tmp/telemetry-gateway/events.log. Needs root; running it twice does no harm.
# Usage: gateway.sh [start|stop]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
run=/tmp/telemetry-gateway
names="stg1sgateway.telemetry.example ecv1sgateway.telemetry.example servicegateway.telemetry.example"
trusted=/usr/local/share/ca-certificates/telemetry-gateway.crt

if [ -f "$run/pid" ]; then
    kill "$(cat "$run/pid")" 2>/dev/null || true
    rm -f "$run/pid"
fi
[ "${1:-start}" = stop ] && exit 0

mkdir -p "$run"
for name in $names; do
    grep -q "[[:space:]]$name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done
# Each certificate gets a subject of its own: Mono's store files certificates by subject hash, and its
# sync drops a replaced certificate's file together with the one that replaces it.
if [ ! -s "$run/key.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=telemetry.example $(date +%s%N)" \
        -addext "subjectAltName=$(printf 'DNS:%s,' $names | sed 's/,$//')" \
        -keyout "$run/key.pem" -out "$run/cert.pem" 2>/dev/null
fi
if ! cmp -s "$run/cert.pem" "$trusted"; then
    cp "$run/cert.pem" "$trusted"
    update-ca-certificates >/dev/null 2>&1
fi

python3 "$here/gateway.py" "$run/events.log" "$run/cert.pem" "$run/key.pem" >"$run/gateway.out" 2>&1 &
echo $! > "$run/pid"
for _ in $(seq 50); do
    (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null && exit 0
    sleep 0.1
done
echo "telemetry gateway did not start; see $run/gateway.out" >&2
exit 1

#!/usr/bin/env bash
# The stand-in for Amazon S3: moto's S3 server on 127.0.0.1. Usage: stubs/s3.sh COMMAND...
# Creates the bucket $S3_BUCKET (default example-bucket) in eu-west-1, runs COMMAND under
# xvfb-run -a with AWS_ENDPOINT_URL_S3 pointing at the server, stops it, exits with COMMAND's code.
set -u
here=$(cd "$(dirname "$0")" && pwd)
port=${S3_PORT:-5000}
if [ ! -d "$here/.deps/usr" ]; then # moto's server needs flask_cors; Debian's copy is pure Python
  mkdir -p "$here/.deps" && (cd "$here/.deps" && apt-get download python3-flask-cors && dpkg -x python3-flask-cors_*.deb .) || exit 1
fi
PYTHONPATH="$here/.deps/usr/lib/python3/dist-packages" moto_server -H 127.0.0.1 -p "$port" > "$here/.deps/moto.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
export AWS_ENDPOINT_URL_S3=http://127.0.0.1:$port
until curl -s -o /dev/null "$AWS_ENDPOINT_URL_S3"; do sleep 0.2; done
curl -sf -X PUT "$AWS_ENDPOINT_URL_S3/${S3_BUCKET:-example-bucket}" -H 'Content-Type: application/xml' --data-binary \
  '<CreateBucketConfiguration><LocationConstraint>eu-west-1</LocationConstraint></CreateBucketConfiguration>' > /dev/null || exit 1
xvfb-run -a "$@"

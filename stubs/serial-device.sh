#!/usr/bin/env bash
# Stand-in for the serial device (a cash-drawer / receipt-printer interface on a serial line).
# Makes a pseudo-terminal pair with socat: the program's end is /dev/ttyUSB0, which the window
# lists; the device end is $SERIAL_DEVICE, where a person or a test reads what the program sent
# and writes what the device answers. Runs the given command with modemlines.so preloaded,
# then stops the pair.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
export SERIAL_DEVICE=${SERIAL_DEVICE:-/tmp/ttyUSB0.device}
[ "$here/modemlines.so" -nt "$here/modemlines.c" ] ||
    gcc -shared -fPIC -o "$here/modemlines.so" "$here/modemlines.c" -ldl
socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$SERIAL_DEVICE" &
trap 'kill $!' EXIT
while [ ! -e /dev/ttyUSB0 ] || [ ! -e "$SERIAL_DEVICE" ]; do sleep 0.1; done
LD_PRELOAD=$here/modemlines.so "$@"

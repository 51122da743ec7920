#!/usr/bin/env bash
# Stand-in for the radio on its USB programming cable: socat joins two pseudo-terminals, the
# program's end linked as a USB serial port (default /dev/ttyUSB0, or $1), and the radio
# stand-in (Radio/) answers on the other end. Runs until stopped (Ctrl+C).
set -e
cd "$(dirname "$0")"
port=${1:-/dev/ttyUSB0}
radioEnd=$(mktemp -u /tmp/radio.XXXXXX)
cc -shared -fPIC -o ptyioctl.so ptyioctl.c -ldl
dotnet build Radio/Radio.csproj -o Radio/out -nologo -v q
socat pty,raw,echo=0,link="$port" pty,raw,echo=0,link="$radioEnd" &
trap 'kill $!' EXIT
while [ ! -e "$port" ] || [ ! -e "$radioEnd" ]; do sleep 0.1; done
echo "在写频软件中选择串口: $port"
LD_PRELOAD="$PWD/ptyioctl.so" mono Radio/out/Radio.exe "$radioEnd"

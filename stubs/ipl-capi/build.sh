#!/bin/sh
# Builds the ipl-capi stand-in: build.sh [output-dir] (default: stubs/ipl-capi/bin); Mono finds
# libipl-capi.so for DllImport("ipl-capi.dll").
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/bin}
mkdir -p "$out"
gcc -O2 -shared -fPIC -fvisibility=hidden -o "$out/libipl-capi.so" "$here/ipl-capi.c"
echo "$out/libipl-capi.so"

#!/bin/sh
# Builds the ZenlelioNative stand-in: libZenlelioNative.so next to this script, or in the directory given as $1.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here}
mkdir -p "$out"
gcc -shared -fPIC -O2 -fvisibility=hidden -o "$out/libZenlelioNative.so" "$here/zenlelio_native.c" -l:libzstd.so.1

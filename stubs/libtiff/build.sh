#!/bin/sh
# Builds the libtiff stand-in: out/libtiff.so (found by Mono for DllImport("libtiff")), over the
# system's libtiff (Debian package libtiff6).
set -e
cd "$(dirname "$0")"
mkdir -p out
LIB=$(ls /usr/lib/*/libtiff.so.6 /usr/lib/libtiff.so.6 2>/dev/null | head -1)
gcc -std=c11 -O2 -fPIC -shared -fvisibility=hidden -Wall -o out/libtiff.so libtiff.c "$LIB" -Wl,-rpath,"$(dirname "$LIB")"

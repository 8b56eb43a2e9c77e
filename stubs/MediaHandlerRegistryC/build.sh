#!/bin/sh
# Builds the MediaHandlerRegistryC stand-in: out/libMediaHandlerRegistryC.so (found by Mono for
# DllImport("MediaHandlerRegistryC")), over the system's libtiff 6 and libpng 1.6.
set -e
cd "$(dirname "$0")"
mkdir -p out
TIFF=$(ls /usr/lib/*/libtiff.so.6 /usr/lib/libtiff.so.6 2>/dev/null | head -1)
PNG=$(ls /usr/lib/*/libpng16.so.16 /usr/lib/libpng16.so.16 2>/dev/null | head -1)
gcc -std=c11 -O2 -fPIC -shared -fvisibility=hidden -Wall -o out/libMediaHandlerRegistryC.so mediahandler.c "$TIFF" "$PNG" -Wl,-rpath,"$(dirname "$TIFF")"

#!/bin/sh
# Builds the ProcessingITK stand-in: build.sh [output-dir]  (default: stubs/ProcessingITK/bin)
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/bin}
mkdir -p "$out"
gcc -O2 -shared -fPIC -fvisibility=hidden -o "$out/libProcessingITK.so" "$here/ProcessingITK.c" -lm
echo "$out/libProcessingITK.so"

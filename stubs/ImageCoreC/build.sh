#!/bin/sh
# Builds the ImageCoreC stand-in: out/libImageCoreC.so (found by Mono for DllImport("ImageCoreC")).
set -e
cd "$(dirname "$0")"
mkdir -p out
gcc -std=c11 -D_POSIX_C_SOURCE=200809L -O2 -fPIC -shared -fvisibility=hidden -Wall -Wno-unused-function -o out/libImageCoreC.so imagecore.c -lm

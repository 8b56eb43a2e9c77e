#!/bin/sh
# Builds the user32 stand-in: out/libuser32.so, found by Mono for DllImport("user32.dll").
set -e
cd "$(dirname "$0")"
mkdir -p out
gcc -O2 -shared -fPIC -Wall -o out/libuser32.so user32.c

#!/bin/sh
# Builds the advapi32 stand-in: out/libadvapi32.so, found by Mono for DllImport("advapi32.dll").
set -e
cd "$(dirname "$0")"
mkdir -p out
gcc -O2 -shared -fPIC -Wall -o out/libadvapi32.so advapi32.c

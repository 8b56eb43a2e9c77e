#!/bin/sh
# Builds the uxtheme stand-in: out/libuxtheme.so, found by Mono for DllImport("uxtheme.dll").
set -e
cd "$(dirname "$0")"
mkdir -p out
gcc -O2 -shared -fPIC -Wall -o out/libuxtheme.so uxtheme.c

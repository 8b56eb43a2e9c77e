#!/bin/sh
# Builds the twCSdk stand-in and installs it beside the agent: <out>/tw/x64/libtwCSdk.so (and
# twCSdk.dll, the name the SDK checks for) plus com.quararex.dll.config (Mono library map).
# Usage: stubs/twCSdk/build.sh <agent output directory>
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:?agent output directory}
mkdir -p "$out/tw/x64"
gcc -shared -fPIC -O2 -Wall -Wno-unused-parameter -o "$out/tw/x64/libtwCSdk.so" "$here/twCSdk.c"
cp "$out/tw/x64/libtwCSdk.so" "$out/tw/x64/twCSdk.dll"
cp "$here/com.quararex.dll.config" "$out/com.quararex.dll.config"

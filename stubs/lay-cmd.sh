#!/bin/sh
# Lays Windows' path C:\Windows\System32\cmd.exe in the folder given, the program's working directory, as
# links to the cmd.exe stand-in here: Mono resolves that fixed path against the working directory.
stubs="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$1/C:/Windows/System32"
ln -sf "$stubs/cmd.exe" "$1/C:/Windows/System32/cmd.exe"
ln -sf "$stubs/cmd.exe" "$1/C:\\Windows\\System32\\cmd.exe"

#!/bin/sh
# Stand-in for Ghostscript 8.60's Windows installer: registers this folder's
# gsdll32.dll as GS_DLL of the 32-bit 8.60 install, in Mono's own registry.
set -e
dir=$(cd "$(dirname "$0")" && pwd)
csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\GPL Ghostscript\8.60").SetValue("GS_DLL", "'"$dir"'/gsdll32.dll");'

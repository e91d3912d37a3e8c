#!/bin/sh
# STAND-IN for an installed Microsoft Office: writes the registry keys that the update tool reads
# (HKCR\Word.Application\CurVer and HKLM\SOFTWARE\Microsoft\Office\<v>.0\Outlook Bitness) into
# Mono's registry, so its add-in branches run. Usage: office_registry.sh [version=14] [bitness=x86]
v=${1:-14}; b=${2:-x86}
csharp -e "Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"Word.Application\\CurVer\").SetValue(null, \"Word.Application.$v\"); Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Microsoft\\Office\\$v.0\\Outlook\").SetValue(\"Bitness\", \"$b\");"

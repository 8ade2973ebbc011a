#!/usr/bin/env bash
# Builds every project of the solution and runs all tests under Mono, on an Xvfb display (the forms need one).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
# The data folder that the installer creates (CommonApplicationData under Mono is /usr/share).
mkdir -p /usr/share/DorbeVexBackup
dotnet build DorbeVex.slnx -nologo -v q -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
xvfb-run -a mono "$packages/xunit.runner.console/2.4.1/tools/net472/xunit.console.exe" tests/bin/Debug/net48/DorbeVex.Tests.dll -noshadow -parallel none "$@"

#!/usr/bin/env bash
# Builds the whole solution and runs the tests under Mono, with Xvfb for the WinForms dialogs.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PitISRevitInterface.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
# -noshadow: the assemblies run from their build folder, as Revit runs the add-in's from its folder
# (the add-in loads PitISRevitInterfaceAddinDynamic from there).
MONO_IOMAP=all xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/PitISRevitInterface.Tests.dll -parallel none -noshadow "$@"

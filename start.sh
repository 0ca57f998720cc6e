#!/bin/sh
# Starts the window against the stand-in installation in stubs/install: builds the program, then
# writes the registry values that it reads, with absolute paths, into a registry folder of its own.
set -e
top=$(cd "$(dirname "$0")" && pwd)
dotnet build "$top/src" -nologo -v q
install="$top/stubs/install"
export MONO_REGISTRY_PATH="$top/src/obj/registry"
key="$MONO_REGISTRY_PATH/LocalMachine/software/accpac international, inc./accpac/configuration"
mkdir -p "$key"
cat > "$key/values.xml" <<VALUES
<values>
<value name="Programs" type="string">$install/Programs</value>
<value name="SharedData" type="string">$install/SharedData</value>
<value name="ProductUpdate" type="string">2</value>
</values>
VALUES
exec mono "$top/src/bin/Debug/net48/InstallCheck.exe"

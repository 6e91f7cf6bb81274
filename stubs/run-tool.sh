#!/usr/bin/env bash
# Runs the UPS URI tool (UPS_API_URL_Change_July_2016) on this machine's stand-ins:
# builds the solution (with the msi stand-in, libmsi.so) and the SQL Server stand-in, copies the
# sample install (stubs/install) to a temp folder with the stand-in's port filled in, registers it
# in a temp Mono registry (MONO_REGISTRY_PATH), starts the SQL Server stand-in with the seed data,
# runs the real exe under mono with MONO_IOMAP=all, and stops the stand-in at the end.
#
#     stubs/run-tool.sh               database branch (the connector Web.Config is left out)
#     stubs/run-tool.sh --connector   connector branch
set -euo pipefail
cd "$(dirname "$0")/.."

connector=0
[ "${1:-}" = "--connector" ] && connector=1

dotnet build Telrino.sln -v quiet -nologo

tmp=$(mktemp -d)
sql_pid=
cleanup() {
    if [ -n "$sql_pid" ]; then kill "$sql_pid" 2>/dev/null || true; wait "$sql_pid" 2>/dev/null || true; fi
    rm -rf "$tmp"
}
trap cleanup EXIT

port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
install="$tmp/install"

# The sample install, with its placeholders filled in.
cp -r stubs/install "$install"
find "$install" -type f -exec sed -i -e "s|@INSTALL_DIR@|$install|g" -e "s|@SQL_PORT@|$port|g" {} +
[ "$connector" = 1 ] || rm "$install/Shipment Server/Web Site/Connectors/UPS/Web.Config"

# What the product's installer registers: HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\
# {DE24FA24-AC42-4BCC-91CE-5EE4E50EF4BD}, value InstallLocation (Mono keeps key folders in lower case).
export MONO_REGISTRY_PATH="$tmp/registry"
key="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/uninstall/{de24fa24-ac42-4bcc-91ce-5ee4e50ef4bd}"
mkdir -p "$key"
printf '<values>\n<value name="InstallLocation"\ntype="string">%s</value>\n</values>\n' "$install" > "$key/values.xml"

seed=stubs/SqlServer/seed
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe --port "$port" --data "$tmp/data" \
    --seed Main=$seed/main.sql --seed Main=$seed/tenant.sql --seed Tenant1=$seed/tenant.sql --seed Tenant2=$seed/tenant.sql \
    > "$tmp/sqlserver.log" 2>&1 &
sql_pid=$!
for i in $(seq 100); do
    grep -q "Listening on 127.0.0.1:$port" "$tmp/sqlserver.log" && break
    if ! kill -0 "$sql_pid" 2>/dev/null || [ "$i" = 100 ]; then
        echo "The SQL Server stand-in did not start:" >&2
        cat "$tmp/sqlserver.log" >&2
        exit 1
    fi
    sleep 0.1
done

MONO_IOMAP=all mono UPS_API_URL_Change_July_2016/bin/Debug/net48/UPS_API_URL_Change_July_2016.exe

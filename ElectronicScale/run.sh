#!/usr/bin/env bash
# Starts the 电子秤 terminal as a user runs it: the 物料管家 server stand-in on a free port with its
# seed, that address written into config.json beside the exe, then the exe under Mono (on the
# user's display, or under Xvfb when there is none). Sign in as 13800000000 / 123456.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/WuliaoServer -v q -nologo >/dev/null
dotnet build ElectronicScale -v q -nologo >/dev/null
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mono stubs/WuliaoServer/bin/Debug/net48/WuliaoServer.exe "$port" stubs/WuliaoServer/seed.json &
server=$!
trap 'kill $server 2>/dev/null' EXIT
out=ElectronicScale/bin/Debug/net48
python3 - "$out/config.json" "$port" <<'PY'
import json, os, sys
path, port = sys.argv[1], sys.argv[2]
config = json.load(open(path, encoding="utf-8-sig")) if os.path.exists(path) else {}
config["webSite"] = "http://127.0.0.1:%s/" % port
json.dump(config, open(path, "w", encoding="utf-8"), ensure_ascii=False, indent=2)
PY
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono "$out/ElectronicScale.exe"; else xvfb-run -a mono "$out/ElectronicScale.exe"; fi

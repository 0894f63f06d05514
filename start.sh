#!/usr/bin/env bash
# Builds the site and serves it: nginx on 127.0.0.1:8080 in front of Mono's FastCGI server.
set -e
cd "$(dirname "$0")"
dotnet build -nologo -v q
# ASP.NET runs a shadow copy of the assembly, so the kernel32 stand-in is found through this path.
export LD_LIBRARY_PATH="$PWD/Bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
fastcgi-mono-server4 /applications=/:"$PWD" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
trap 'kill $fastcgi' EXIT
nginx -c "$PWD/nginx.conf"

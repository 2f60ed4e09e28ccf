#!/usr/bin/env bash
# Installs the Debian packages the service needs to build, run and be tested: Mono (the .NET
# Framework runtime), its FastCGI ASP.NET host, nginx, PostgreSQL and the aiosmtpd SMTP server.
set -euo pipefail
packages="mono-complete mono-fastcgi-server4 nginx postgresql python3-aiosmtpd curl"
missing=""
for p in $packages; do
    dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi

#!/usr/bin/env bash
# Stops the directory stand-in started by start.sh, by its pid.
#   bash stubs/directory/stop.sh [folder]     (default: run/directory)
here=$(cd "$(dirname "$0")" && pwd)
pidfile=${1:-$here/../../run/directory}/slapd.pid
[ -f "$pidfile" ] && kill "$(cat "$pidfile")" && echo "Directory stopped"

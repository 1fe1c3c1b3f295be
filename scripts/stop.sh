#!/usr/bin/env bash
# Stops what scripts/start.sh started, each with its own children (MariaDB keeps running).
cd "$(dirname "$0")/.."
[ -f run/pids ] && while read -r pid; do kill -- "-$pid" 2>/dev/null || true; done < run/pids
rm -f run/pids

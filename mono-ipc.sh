#!/usr/bin/env bash
# Mono names every IPC channel "unix", so the client channel that the listener and the add-in register
# to call each other would clash with their own server channel: its machine-wide template in Mono's
# machine.config gets a name of its own. start.sh and .ci/run run it; needs root.
sed -i 's|<channel ref="ipc client" displayName|<channel ref="ipc client" name="ipc client" displayName|' /etc/mono/4.5/machine.config

#!/usr/bin/env bash
# Starts a dcmtk peer (stand-in of a PACS or worklist server) on the given port over data made here from the text
# dumps in qr/ and wl/ by dump2dcm. The work folder receives the files; the peer runs in the foreground.
#   peer.sh qr PORT WORKDIR   dcmqrscp, AE title QRSCP: 2 patients, 3 studies, 4 series (MR, CT)
#   peer.sh wl PORT WORKDIR   wlmscpfs, AE title WLMSCP: 3 entries, stations MRSTATION (2) and CTSTATION (1)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
kind=$1 port=$2 work=$(mkdir -p "$3" && cd "$3" && pwd)
case $kind in
qr)
    mkdir -p "$work/db"
    for f in "$here"/qr/*.dump; do dump2dcm -q "$f" "$work/db/$(basename "$f" .dump).dcm"; done
    dcmqridx "$work/db" "$work"/db/*.dcm
    sed "s#@DB@#$work/db#" "$here/dcmqrscp.cfg" > "$work/dcmqrscp.cfg"
    exec dcmqrscp -c "$work/dcmqrscp.cfg" "$port" ;;
wl)
    mkdir -p "$work/WLMSCP"
    touch "$work/WLMSCP/lockfile"
    for f in "$here"/wl/*.dump; do dump2dcm -q "$f" "$work/WLMSCP/$(basename "$f" .dump).wl"; done
    exec wlmscpfs -dfp "$work" --single-process "$port" ;;
*)
    echo "usage: peer.sh qr|wl PORT WORKDIR" >&2
    exit 2 ;;
esac

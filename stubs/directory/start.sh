#!/usr/bin/env bash
# Stand-in for the Active Directory domain: starts Debian's slapd on 127.0.0.1 with the sample
# directory, in its own folder (no change to /etc). Stop it with stop.sh.
#   bash stubs/directory/start.sh [port] [folder]     (defaults: 3890, run/directory)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-3890}
run=$(mkdir -p "${2:-$here/../../run/directory}" && cd "${2:-$here/../../run/directory}" && pwd)
rm -rf "$run/data" && mkdir -p "$run/data"
cat > "$run/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include $here/directory.schema
pidfile $run/slapd.pid
argsfile $run/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=com"
rootdn "cn=admin,dc=example,dc=com"
directory $run/data
access to * by * read
CONF
user=$(id -un)
{ cat "$here/directory.ldif"; printf '\ndn: cn=%s,ou=people,dc=example,dc=com\nobjectClass: person\nobjectClass: samAccount\ncn: %s\nsn: %s\nsAMAccountName: %s\ndistinguishedName: cn=%s,ou=people,dc=example,dc=com\n' "$user" "$user" "$user" "$user" "$user"; } > "$run/directory.ldif"
slapadd -q -f "$run/slapd.conf" -l "$run/directory.ldif"
slapd -f "$run/slapd.conf" -h "ldap://127.0.0.1:$port/"
for i in $(seq 50); do ldapsearch -x -H "ldap://127.0.0.1:$port" -b dc=example,dc=com -s base >/dev/null 2>&1 && break; sleep 0.1; done
echo "Directory on ldap://127.0.0.1:$port/dc=example,dc=com (pid $(cat "$run/slapd.pid"))"

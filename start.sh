#!/usr/bin/env bash
# Starts the whole on 127.0.0.1: the directory (3890), the decision point stand-in with the sample
# policy (8085), the sample web application (8090) and the central-administration site (8091),
# both on mono-fastcgi-server4 behind nginx. The farm, event log and logs are kept in run/; the
# farm is copied from stubs/farm the first time. Stop everything with stop.sh.
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd)
missing=""
for pkg in mono-complete slapd ldap-utils nginx mono-fastcgi-server4; do
  dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
run=$top/run
dotnet build Security.slnx -nologo -v q -clp:ErrorsOnly >/dev/null
mkdir -p "$run/nginx"
[ -d "$run/farm" ] || cp -r stubs/farm "$run/farm"
rm -rf "$run/centraladmin" && cp -r stubs/centraladmin "$run/centraladmin"
mkdir -p "$run/centraladmin/_admin/TSPM"
cp IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer/TSPMConfiguration.aspx "$run/centraladmin/_admin/TSPM/EnforcementPoint.aspx"
cp IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer/TSPMConfiguration.aspx "$run/centraladmin/_admin/TSPM/RoleProvider.aspx"
for site in "$run/farm/webapp" "$run/centraladmin"; do
  mkdir -p "$site/bin"
  cp stubs/SharePoint.Admin/bin/Debug/*.dll IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule/bin/Debug/IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule.dll \
     IBM.Taltavel.SecurityPolicyManager.Providers/bin/Debug/IBM.Taltavel.SecurityPolicyManager.Providers.dll "$site/bin/"
done
cat > "$run/env" <<ENV
export SPFARM=$run/farm/farm.xml
export MONO_EVENTLOG_TYPE=local:$run/eventlog
export DIRECTORY_URL=LDAP://127.0.0.1:3890/dc=example,dc=com
ENV
. "$run/env"
(cd stubs/SharePoint.Admin/bin/Debug && for part in MOSS.Deployer Providers.Deployer; do
  mono /usr/lib/mono/4.5/installutil.exe IBM.Taltavel.SecurityPolicyManager.$part.dll >/dev/null; done)

bash stubs/directory/start.sh 3890 "$run/directory"
nohup mono stubs/PolicyDecisionPoint/bin/Debug/PolicyDecisionPoint.exe 8085 stubs/PolicyDecisionPoint/policy.txt > "$run/pdp.log" 2>&1 &
echo $! > "$run/pdp.pid"
nohup fastcgi-mono-server4 --applications=/:"$run/farm/webapp" --socket=tcp:127.0.0.1:9090 > "$run/webapp.log" 2>&1 &
echo $! > "$run/webapp.pid"
nohup fastcgi-mono-server4 --applications=/:"$run/centraladmin" --socket=tcp:127.0.0.1:9091 > "$run/centraladmin.log" 2>&1 &
echo $! > "$run/centraladmin.pid"

# The web application's users (password = name), whose name nginx passes in the HTTPHeader subject
# handler's default header, iv-user-l.
: > "$run/nginx/htpasswd"
for user in alice bob; do echo "$user:$(openssl passwd -apr1 "$user")" >> "$run/nginx/htpasswd"; done
fastcgi="include /etc/nginx/fastcgi_params; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; fastcgi_param PATH_INFO \"\";"
cat > "$run/nginx/nginx.conf" <<CONF
$([ "$(id -u)" = 0 ] && echo "user root;")
daemon on;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi;
  scgi_temp_path $run/nginx/scgi;
  server {
    listen 127.0.0.1:8090;
    root $run/farm/webapp;
    auth_basic "SharePoint - 8090";
    auth_basic_user_file $run/nginx/htpasswd;
    location / { $fastcgi fastcgi_param HTTP_IV_USER_L \$remote_user; fastcgi_pass 127.0.0.1:9090; }
  }
  server {
    listen 127.0.0.1:8091;
    root $run/centraladmin;
    location / { $fastcgi fastcgi_pass 127.0.0.1:9091; }
  }
}
CONF
nginx -c "$run/nginx/nginx.conf" -p "$run/nginx"
for port in 8085 9090 9091 8090 8091; do
  for i in $(seq 100); do (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.2; done
done
echo "Web application http://127.0.0.1:8090/ (users alice and bob, password = name), central administration http://127.0.0.1:8091/_admin/applications.aspx"
echo "For the admin command:  . run/env"

#!/bin/bash
# ./run.sh        builds, then starts the app on http://127.0.0.1:8080/ (Ctrl-C stops it)
# ./run.sh test   builds, then runs the tests
# ./run.sh serve  starts what is built: the stand-in of stubs/, fastcgi-mono-server4 and nginx
set -e
cd "$(dirname "$0")"
root=$PWD
if [ "$1" != serve ]; then
    dotnet build -v q -nologo src
    dotnet build -v q -nologo stubs
fi
if [ "$1" = test ]; then
    dotnet build -v q -nologo tests
    exec mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/DaltaRix.Tests.dll
fi
run=$root/.run
mkdir -p "$run/tmp"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $run/tmp;
    fastcgi_temp_path $run/tmp;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap exit TERM INT
(cd stubs && exec dotnet bin/Stubs.dll --urls http://127.0.0.1:5080) &
MONO_IOMAP=all TMPDIR=$run/tmp HOME=$run fastcgi-mono-server4 /applications=/:$root/src /socket=tcp:127.0.0.1:9000 &
nginx -e stderr -p "$run" -c "$run/nginx.conf" &
echo "Open http://127.0.0.1:8080/"
wait

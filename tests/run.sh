#!/usr/bin/env bash
# Builds the launcher and runs every test. Starts on 127.0.0.1 what the tests need, and stops it
# after: OpenSSH's sshd (a real SFTP server, with a throwaway account and a package tree) and the
# back-office server stand-in from stubs/.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
work=$(mktemp -d)
server_pid=
cleanup() {
    [ -n "$server_pid" ] && kill "$server_pid" 2>/dev/null
    [ -f "$work/sshd.pid" ] && kill "$(cat "$work/sshd.pid")" 2>/dev/null
    rm -rf "$work"
}
trap cleanup EXIT
free_port() { python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
wait_port() {
    for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done
    echo "nothing listens on port $1" >&2; return 1
}

export LAUNCHER_TEST_VERSION=9.4.1234.0
export LAUNCHER_TEST_SFTP_USER=launchertest LAUNCHER_TEST_SFTP_PASSWORD=launcher-secret
export LAUNCHER_TEST_SFTP_PORT=$(free_port) LAUNCHER_TEST_SERVER_PORT=$(free_port)
export LAUNCHER_TEST_STUBS="$root/stubs"
# Utils.LOCAL_APPDATA follows LocalApplicationData, which is XDG_DATA_HOME on Linux.
export XDG_DATA_HOME="$work/data"
# The tests' own temporary folders go with the rest.
export TMPDIR="$work/tmp"
mkdir -p "$TMPDIR"

# SFTP: the account, its package tree, and sshd with a config of its own.
if [ ! -x /usr/sbin/sshd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server >/dev/null
fi
id "$LAUNCHER_TEST_SFTP_USER" >/dev/null 2>&1 || useradd -m "$LAUNCHER_TEST_SFTP_USER"
echo "$LAUNCHER_TEST_SFTP_USER:$LAUNCHER_TEST_SFTP_PASSWORD" | chpasswd
home=$(getent passwd "$LAUNCHER_TEST_SFTP_USER" | cut -d: -f6)
rm -rf "$home/packages"
mkdir -p "$home/packages/$LAUNCHER_TEST_VERSION/RMS/docs"
head -c 300000 /dev/urandom > "$home/packages/$LAUNCHER_TEST_VERSION/RMS/package.msi"
head -c 1234 /dev/urandom > "$home/packages/$LAUNCHER_TEST_VERSION/RMS/docs/readme.txt"
chown -R "$LAUNCHER_TEST_SFTP_USER" "$home/packages"
export LAUNCHER_TEST_SFTP_HOME="$home"
mkdir -p /run/sshd
ssh-keygen -q -t ed25519 -N '' -f "$work/host_key"
cat > "$work/sshd_config" <<CONF
ListenAddress 127.0.0.1
Port $LAUNCHER_TEST_SFTP_PORT
HostKey $work/host_key
PidFile $work/sshd.pid
PasswordAuthentication yes
UsePAM no
Subsystem sftp internal-sftp
CONF
/usr/sbin/sshd -f "$work/sshd_config"
wait_port "$LAUNCHER_TEST_SFTP_PORT"

# The back-office server stand-in.
python3 "$root/stubs/backoffice_server.py" "$LAUNCHER_TEST_SERVER_PORT" "Test server" default "$LAUNCHER_TEST_VERSION" STARTED_SUCCESSFULLY &
server_pid=$!
wait_port "$LAUNCHER_TEST_SERVER_PORT"

dotnet test "$root/tests/pelvaZa.Tests.csproj"

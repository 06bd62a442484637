"""Starts the service the way the README does (node with edge-js loading build/Pomelo.dll) and
gives the tests a game server's Ice client and a connector's TCP socket."""
import json
import os
import pathlib
import queue
import signal
import socket
import struct
import subprocess
import time

import Ice
import pytest

ROOT = pathlib.Path(__file__).resolve().parent.parent
Ice.loadSlice("-I" + Ice.getSliceDir() + " " + str(ROOT / "src/BattleIce/BattleIce.ice"))
import BattleIce  # noqa: E402

# What the README's start does for edge-js under Mono.
NODE_ENV = dict(os.environ, LD_PRELOAD="/usr/lib/libmonosgen-2.0.so.1")
JOIN_OK, JOIN_RECONNECT, ALREADY_EXISTS, PARAM_ERROR = 0, 1, -1, -2


def free_port():
    with socket.socket() as s:
        s.bind(("127.0.0.1", 0))
        return s.getsockname()[1]


def listening(port):
    with socket.socket() as s:
        return s.connect_ex(("127.0.0.1", port)) == 0


class Service:
    """The host started on free ports with its log in folder; drop leaves a settings group out."""

    def __init__(self, folder, level=0, drop=None):
        self.fast, self.ice = free_port(), free_port()
        settings = json.loads((ROOT / "host/config.json").read_text())
        settings["zoneConfig"]["startPath"] = str(ROOT / "build")
        settings["fastStreamConfig"]["port"] = self.fast
        settings["iceConfig"]["port"] = self.ice
        settings["logConfig"].update(configFile=str(ROOT / "host/log4net.config"), outputPath=str(folder), level=level)
        if drop:
            del settings[drop]
        (folder / "settings.json").write_text(json.dumps(settings))
        self.log = folder / "pomelo.log"
        self.console = folder / "console.txt"
        with open(self.console, "w") as out:
            self.proc = subprocess.Popen(["node", "host/index.js", str(folder / "settings.json")],
                                         cwd=ROOT, env=NODE_ENV, stdout=out, stderr=subprocess.STDOUT)
        deadline = time.time() + 60
        while "init returned" not in self.output() and self.proc.poll() is None and time.time() < deadline:
            time.sleep(0.2)
        while not drop and not (listening(self.fast) and listening(self.ice)) and time.time() < deadline:
            time.sleep(0.2)

    def output(self):
        return self.console.read_text(errors="replace")

    def logged(self):
        return self.log.read_text(errors="replace") if self.log.exists() else ""

    def stop(self):
        self.proc.send_signal(signal.SIGTERM)
        return self.proc.wait(timeout=60)

    def zone_manager(self, communicator):
        return BattleIce.ZoneManagerPrx.checkedCast(
            communicator.stringToProxy("zoneManager:tcp -h 127.0.0.1 -p %d" % self.ice))


class Callback(BattleIce.ZoneManagerCallback):
    def __init__(self):
        self.events = queue.Queue()

    def eventNotify(self, eventType, msg, current=None):
        self.events.put((eventType, msg))


class GameServer:
    """A game server that binds its callback servant over its own connection, as game servers do."""

    def __init__(self, service, gsid, uuid):
        self.communicator = Ice.initialize()
        self.zm = service.zone_manager(self.communicator)
        self.callback = Callback()
        adapter = self.communicator.createObjectAdapter("")
        adapter.add(self.callback, Ice.Identity(gsid, ""))
        adapter.activate()
        self.zm.ice_getConnection().setAdapter(adapter)
        self.bound = self.zm.setCallback(Ice.Identity(gsid, ""), uuid)

    def close(self):
        self.communicator.destroy()


class Connector:
    """A connector's socket: frames are S16 key length, S32 body length, key, body."""

    def __init__(self, service):
        self.sock = socket.create_connection(("127.0.0.1", service.fast))
        self.sock.settimeout(10)

    def send(self, key, body, key_len=None, body_len=None):
        key, body = key.encode(), body.encode()
        self.sock.sendall(struct.pack("<hi", len(key) if key_len is None else key_len,
                                      len(body) if body_len is None else body_len) + key + body)

    def reply(self):
        """A reply frame: u8 uid length, u32 data length, uid, data."""
        uid_len, data_len = struct.unpack("<BI", self.read(5))
        return self.read(uid_len).decode(), self.read(data_len).decode()

    def read(self, n):
        data = b""
        while len(data) < n:
            chunk = self.sock.recv(n - len(data))
            if not chunk:
                raise ConnectionError("closed")
            data += chunk
        return data

    def closed(self):
        try:
            return self.sock.recv(1) == b""
        except ConnectionResetError:
            return True
        except socket.timeout:
            return False


@pytest.fixture(scope="session")
def service(tmp_path_factory):
    svc = Service(tmp_path_factory.mktemp("service"))
    yield svc
    svc.stop()


@pytest.fixture
def communicator():
    with Ice.initialize() as ic:
        yield ic


@pytest.fixture
def zm(service, communicator):
    return service.zone_manager(communicator)


@pytest.fixture
def game_server(service, request):
    servers = []

    def bind(gsid, uuid):
        gs = GameServer(service, gsid, uuid)
        servers.append(gs)
        return gs
    yield bind
    for gs in servers:
        gs.close()

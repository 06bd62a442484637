"""The host's start and stop through edge-js, and the logging set up by the start."""
import json
import socket
import subprocess
import time

from conftest import NODE_ENV, ROOT, Service, free_port, listening


def test_init_starts_faststream_and_ice_on_the_configured_ports(service):
    assert "init returned 0" in service.output()
    assert listening(service.fast) and listening(service.ice)
    assert "ICE started !" in service.logged()
    assert "INFO  PomeloService - load Ice Imp status = Ice.ObjectImpl" in service.logged()


def test_a_missing_setting_is_printed_reaches_the_host_as_an_error_and_nothing_starts(tmp_path):
    svc = Service(tmp_path, drop="iceConfig")
    try:
        assert svc.proc.wait(timeout=60) == 1
        assert "init returned" not in svc.output()
        assert "iceConfig" in svc.output()
        assert not listening(svc.fast) and not listening(svc.ice)
    finally:
        svc.proc.kill()


def test_a_second_init_is_logged_and_refused(tmp_path, service):
    settings = json.loads((service.log.parent / "settings.json").read_text())
    settings["fastStreamConfig"]["port"], settings["iceConfig"]["port"] = free_port(), free_port()
    script = """
        const edge = require('edge-js');
        const settings = JSON.parse(process.argv[1]);
        const init = edge.func({assemblyFile: settings.zoneConfig.startPath + '/Pomelo.dll', typeName: 'Pomelo.EdgeJS', methodName: 'init'});
        init(settings, () => init(settings, (err, result) => { console.log('second init returned ' + result); process.exit(0); }));
    """
    env = dict(NODE_ENV, POMELO_LOG_DIR=str(tmp_path))
    out = subprocess.run(["node", "-e", script, json.dumps(settings)], cwd=ROOT, env=env,
                         capture_output=True, text=True, timeout=60).stdout
    assert "second init returned 0" in out
    assert "ERROR PomeloService" in (tmp_path / "pomelo.log").read_text()


def test_fini_stops_ice_faststream_and_the_zone(tmp_path):
    svc = Service(tmp_path)
    assert listening(svc.fast) and listening(svc.ice)
    assert svc.stop() == 0
    assert not listening(svc.fast) and not listening(svc.ice)
    assert "zone stopped" in svc.logged()


def test_a_level_outside_the_mask_stays_out_of_the_log_and_warnings_reach_the_console(tmp_path):
    svc = Service(tmp_path, level=32 | 64)
    try:
        assert "WARN  FuckStream - start fuck stream on port:%d" % svc.fast in svc.logged()
        assert "start fuck stream on port:%d" % svc.fast in svc.output()
        assert "INFO  PomeloService" not in svc.logged()
    finally:
        svc.stop()


def test_the_monitor_logs_json_and_ice_carries_the_runtime_messages(service, zm):
    zm.getServerState("srv-monitor")
    with socket.create_connection(("127.0.0.1", service.ice)) as raw:
        raw.recv(14)
        raw.setsockopt(socket.SOL_SOCKET, socket.SO_LINGER, b"\x01\x00\x00\x00\x00\x00\x00\x00")
    time.sleep(0.5)
    log = service.logged()
    assert 'INFO  monitor - {"serverId":"srv-monitor"' in log
    assert 'INFO  Ice - {"host":"127.0.0.1","port":%d' % service.ice in log
    assert "WARN  Ice - connection exception" in log

"""Connectors on the FastStream socket: binding, player messages both ways, bad frames."""
import pytest

from conftest import Connector


@pytest.fixture
def bound(service, game_server, zm):
    """A connector bound for a game server that runs a zone with one player."""
    game_server("gs-conn", "uuid-1")
    zm.createZoneRequest("p-conn", "gs-conn", 1, "z-conn", True, "")
    zm.playerEnterRequest("p-conn", "z-conn", "")
    conn = Connector(service)
    conn.send("connetorId", "gs-conn")
    # Frames of one socket are handled in order, so an echo shows the bind went through.
    conn.send("p-conn", "bound")
    assert conn.reply() == ("p-conn", "bound")
    yield conn
    conn.sock.close()


def test_player_messages_reach_the_zone_and_its_replies_reach_the_connector(bound, service):
    bound.send("p-conn", "hello")
    bound.send("p-conn", "again")
    assert bound.reply() == ("p-conn", "hello")
    assert bound.reply() == ("p-conn", "again")
    assert "connector gs-conn bound" in service.logged()


def test_a_connector_is_refused_without_a_bound_game_server_or_while_its_socket_is_connected(bound, service):
    unknown = Connector(service)
    unknown.send("connetorId", "gs-nobody")
    assert unknown.closed()
    second = Connector(service)
    second.send("connetorId", "gs-conn")
    assert second.closed()
    bound.send("p-conn", "still here")
    assert bound.reply() == ("p-conn", "still here")


@pytest.mark.parametrize("key_len, body_len", [(-1, 0), (0, 10 * 1024 * 1024 + 1)])
def test_a_frame_with_a_negative_or_too_large_length_closes_the_socket(bound, key_len, body_len):
    bound.send("", "", key_len=key_len, body_len=body_len)
    assert bound.closed()

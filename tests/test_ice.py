"""Game servers calling the zone manager through a real Ice client, and being called back."""
import json

import Ice
import pytest

from conftest import ALREADY_EXISTS, JOIN_OK, JOIN_RECONNECT, PARAM_ERROR


def test_bind_is_refused_while_the_first_binder_is_reachable_or_an_id_is_empty(game_server, zm):
    assert game_server("gs-alive", "uuid-1").bound == JOIN_OK
    assert game_server("gs-alive", "uuid-2").bound == ALREADY_EXISTS
    assert zm.setCallback(Ice.Identity("", ""), "uuid-3") == PARAM_ERROR
    assert zm.setCallback(Ice.Identity("gs-empty-uuid", ""), "") == PARAM_ERROR


def test_a_new_uuid_binds_once_the_first_binder_is_gone(game_server):
    game_server("gs-restart", "uuid-1").close()
    assert game_server("gs-restart", "uuid-2").bound == JOIN_OK


def test_the_same_uuid_reconnects_and_gets_the_notifications_that_failed(game_server, zm):
    first = game_server("gs-back", "uuid-1")
    zm.createZoneRequest("p-back", "gs-back", 1, "z-back", False, "")
    first.close()
    zm.destroyZoneRequest("z-back")
    again = game_server("gs-back", "uuid-1")
    assert again.bound == JOIN_RECONNECT
    assert again.callback.events.get(timeout=10) == ("zoneDestroyed", '{"instanceId":"z-back"}')


def test_zones_are_created_and_destroyed_with_the_game_server_notified(game_server, zm):
    gs = game_server("gs-zone", "uuid-1")
    created = zm.createZoneRequest("p-zone", "gs-zone", 3, "z-zone", False, "")
    assert zm.createZoneRequest("p-zone", "gs-zone", 3, "z-zone2", False, "") == created + 1
    assert zm.createZoneRequest("p-zone", "gs-zone", 4, "z-zone", True, "") == created + 1
    zm.destroyZoneRequest("z-zone")
    assert gs.callback.events.get(timeout=10) == ("zoneDestroyed", '{"instanceId":"z-zone"}')


def test_a_zone_error_reaches_the_caller_as_an_exception(zm):
    zm.createZoneRequest("p-err", "gs-err", 1, "z-err", False, "")
    with pytest.raises(Ice.UnknownException, match="zone z-err already exists"):
        zm.createZoneRequest("p-err", "gs-err", 1, "z-err", False, "")
    with pytest.raises(Ice.UnknownException, match="no zone z-missing"):
        zm.destroyZoneRequest("z-missing")
    with pytest.raises(Ice.UnknownException, match="no player p-nobody"):
        zm.playerNetStateChanged("p-nobody", "offline")


def test_players_enter_change_state_and_leave(zm):
    zm.createZoneRequest("p1", "gs-p", 1, "z-p", False, "")
    zm.playerEnterRequest("p1", "z-p", "70")
    zm.playerEnterRequest("p2", "z-p", "90")
    zm.playerNetStateChanged("p1", "offline")
    state = json.loads(zm.getServerState("srv-1"))
    assert state["serverId"] == "srv-1"
    assert state["players"]["p1"] == "offline"
    assert zm.getUnitHP("z-p", 1) == 70 and zm.getUnitHP("z-p", 2) == 90
    zm.playerLeaveRequest("p1", "z-p", True)
    zm.playerLeaveRequest("p2", "z-p", False)
    assert zm.getUnitHP("z-p", 1) == 70
    with pytest.raises(Ice.UnknownException, match="no unit 2"):
        zm.getUnitHP("z-p", 2)
    with pytest.raises(Ice.UnknownException, match="no player p1"):
        zm.playerLeaveRequest("p1", "z-p", False)
    assert "p1" not in json.loads(zm.getServerState("srv-1"))["players"]


def test_all_players_are_counted_and_cleared(zm):
    zm.createZoneRequest("p-c", "gs-c", 1, "z-count", False, "")
    before = zm.getAllPlayerCountRequest()
    zm.playerEnterRequest("p-count1", "z-count", "1")
    zm.playerEnterRequest("p-count2", "z-count", "1")
    assert zm.getAllPlayerCountRequest() == before + 2
    zm.clearAllPlayersRequest()
    assert zm.getAllPlayerCountRequest() == 0


def test_register_game_server_answers_a_string(zm):
    assert zm.registerGameServer(12, 34) == "12:34"


def test_servants_named_in_class_config_answer_at_their_identity(service, communicator):
    communicator.stringToProxy("status:tcp -h 127.0.0.1 -p %d" % service.ice).ice_ping()
    with pytest.raises(Ice.ObjectNotExistException):
        communicator.stringToProxy("nobody:tcp -h 127.0.0.1 -p %d" % service.ice).ice_ping()

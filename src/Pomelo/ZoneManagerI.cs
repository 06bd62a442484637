/*
 * Implements the Ice ZoneManager servant by forwarding each request to the IZone passed to the
 * constructor. Most operations use asynchronous dispatch: they hand the zone a callback that
 * completes the Ice request with ice_response or ice_exception, so the reply can arrive on
 * whatever thread the zone completes on. setCallback is synchronous: it builds callback proxies on
 * the caller's own connection and registers them with the IceManager singleton, and then tells the
 * zone which game server to notify.
 */
using BattleIce;
using CommonLang.Log;
using System;
using System.Threading;
using System.Web.Helpers;
using Pomelo.CYVATROModule;

namespace Pomelo
{
    class ZoneManagerI : ZoneManagerDisp_
    {
        private IZone zone;
        private Logger log = LoggerFactory.GetLogger("ZoneManagerI");

        public ZoneManagerI(IZone zone)
        {
            this.zone = zone;
        }

        public override int setCallback(Ice.Identity ident, string srvUUID, Ice.Current current__)
        {
            // The identity name supplied by the caller is used as the game server id for the whole
            // binding.
            string gameServerId = ident.name;
            if (string.IsNullOrEmpty(gameServerId) || string.IsNullOrEmpty(srvUUID))
            {
                return GSBindResult.PARAM_ERROR;
            }
            // The proxy is created on the incoming connection, so notifications travel back over
            // the connection the game server opened instead of a new one.
            Ice.ObjectPrx prx = current__.con.createProxy(ident);
            ZoneManagerCallbackPrx client = ZoneManagerCallbackPrxHelper.uncheckedCast(prx);

            //callback 使用oneway模式，提高吞吐量，1/4耗时，但是会屏蔽调用异常
            int ret = IceManager.instance().setCallback(ident.name, srvUUID, client, ZoneManagerCallbackPrxHelper.uncheckedCast(client.ice_oneway()));
            // This runs for every non-empty request, including one rejected with ALREADY_EXISTS.
            // The zone is told the id either way.
            this.zone.SetCallBack(ident.name);
            return ret;
        }

        /// <summary>
        /// Empty and not an override; nothing registers it as a connection close handler.
        /// </summary>
        public void closed(Ice.Connection con)
        {
            try
            {
            }
            catch (Ice.LocalException)
            {
                
            }
        }

        /// <summary>
        /// Success and failure arrive through separate delegates. The catch covers only exceptions
        /// thrown synchronously by CreateZone itself.
        /// </summary>
        public override void createZoneRequest_async(AMD_ZoneManager_createZoneRequest cb__, string playerId, string gameServerId, int mapTemplateId, string instanceId, bool forceCreate, string data, Ice.Current current__)
        {
            try
            {
                this.zone.CreateZone(playerId, gameServerId, mapTemplateId, instanceId, forceCreate, data,
                    (int ret)=> {
                        cb__.ice_response(ret);
                    }, (Exception err)=> {
                        cb__.ice_exception(err);
                    });
            }
            catch (Exception err)
            {
                log.Error("CreateZone failed, error: " + err.Message, err);
                cb__.ice_exception(err);
            }
        }

        public override void destroyZoneRequest_async(AMD_ZoneManager_destroyZoneRequest cb__, string instanceId, Ice.Current current__)
        {
            try
            {
                // The zone reports through one delegate; a non-null error wins over any result.
                this.zone.DestroyZone(instanceId, (Exception err, object ret) => {
                    if (err != null)
                    {
                        cb__.ice_exception(err);
                    } else
                    {
                        cb__.ice_response();
                    }
                });
            }
            catch (Exception err)
            {
                log.Error("stop failed, error: " + err.Message, err);
                cb__.ice_exception(err);
            }
        }

        public override void playerEnterRequest_async(AMD_ZoneManager_playerEnterRequest cb__, string playerId, string instanceId, string data, Ice.Current current__)
        {
            try
            {
                this.zone.PlayerEnter(playerId, instanceId, data, (Exception err, object ret) => {
                    if (err != null)
                    {
                        cb__.ice_exception(err);
                    }
                    else
                    {
                        cb__.ice_response();
                    }
                });
            }
            catch (Exception err)
            {
                log.Error("add player failed, error: " + playerId + ", " + instanceId + ", " + err.Message, err);
                cb__.ice_exception(err);
            }
        }

        public override void playerLeaveRequest_async(AMD_ZoneManager_playerLeaveRequest cb__, string playerId, string instanceId, bool keepObject, Ice.Current current__)
        {
            try
            {
                // keepObject is passed through unchanged; its meaning is decided by the zone.
                this.zone.PlayerLeave(playerId, instanceId, keepObject, (Exception err, object ret) => {
                    if (err != null)
                    {
                        cb__.ice_exception(err);
                    }
                    else
                    {
                        cb__.ice_response();
                    }
                });
                
            }
            catch (Exception err)
            {
                log.Error("playerLeave failed, error: " + err.Message, err);
                cb__.ice_exception(err);
            }
        }

        public override void playerNetStateChanged_async(AMD_ZoneManager_playerNetStateChanged cb__, string playerId, string state, Ice.Current current__)
        {
            try
            {
                // PlayerNetStateChanged is synchronous, so the reply is sent only after it
                // returns, and a throw becomes the Ice exception.
                this.zone.PlayerNetStateChanged(playerId, state);
                cb__.ice_response();
            }
            catch (Exception err)
            {
                cb__.ice_exception(err);
            }
        }

        public override void clearAllPlayersRequest_async(AMD_ZoneManager_clearAllPlayersRequest cb__, Ice.Current current__)
        {
            // There is no try here, so an exception thrown by ClearAllPlayers itself propagates
            // into the Ice dispatch instead of reaching cb__. The same holds for the methods
            // below.
            this.zone.ClearAllPlayers((Exception err, object ret) => {
                if (err != null)
                {
                    cb__.ice_exception(err);
                }
                else
                {
                    cb__.ice_response();
                }
                // The thread id is logged to show which thread completed the request.
                log.Debug("clearAllPlayers end:" + Thread.CurrentThread.ManagedThreadId);
            });
        }

        public override void getAllPlayerCountRequest_async(AMD_ZoneManager_getAllPlayerCountRequest cb__, Ice.Current current__)
        {
            this.zone.GetAllPlayerCount((Exception err, int ret) => {
                if (err != null)
                {
                    cb__.ice_exception(err);
                }
                else
                {
                    cb__.ice_response(ret);
                }
                log.Debug("getAllPlayerCount end:" + Thread.CurrentThread.ManagedThreadId);
            });
        }

        public override void getServerState_async(AMD_ZoneManager_getServerState cb__, string serverID, Ice.Current current__)
        {
            this.zone.GetServerState(serverID, (Exception err, object state) => {
                if (err != null)
                {
                    cb__.ice_exception(err);
                }
                else
                {
                    // The state object is encoded as a JSON string, because the Ice operation
                    // returns a string.
                    cb__.ice_response(Json.Encode(state));
                }
                log.Debug("getServerState_async end:" + Thread.CurrentThread.ManagedThreadId);
            });
        }

        public override void registerGameServer_async(AMD_ZoneManager_registerGameServer cb__, int serverid, int crossid, Ice.Current current__)
        {
            this.zone.RegisterGameServer(serverid, crossid, (Exception err, string serverId) =>
            {
                if (err != null)
                {
                    cb__.ice_exception(err);
                }
                else
                {
                    // The zone produces a server id string from the two numeric ids, and it is
                    // returned to the caller as is.
                    cb__.ice_response(serverId);
                }
            });
        }

        public override void getUnitHP_async(AMD_ZoneManager_getUnitHP cb__, string instanceId, int objectId, Ice.Current current__)
        {
            this.zone.GetUnitHP(instanceId, objectId, (Exception err, int hp) => {
                if (err != null)
                {
                    cb__.ice_exception(err);
                }
                else
                {
                    cb__.ice_response(hp);
                }
            });
        }
    }
}

// The skeleton and callback proxy of BattleIce.ice (ZoneManager, ZoneManagerCallback) that the server uses.
#pragma warning disable 108 // new keyword hiding

namespace BattleIce
{
    using Ice = global::Ice;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManager : ZoneManagerOperations_, ZoneManagerOperationsNC_
    {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public abstract class ZoneManagerDisp_ : Ice.ObjectImpl, ZoneManager
    {
        #region Slice operations

        public int setCallback(Ice.Identity ident, string srvUUID)
        {
            return setCallback(ident, srvUUID, null);
        }

        public abstract int setCallback(Ice.Identity ident, string srvUUID, Ice.Current current__);

        public void createZoneRequest_async(AMD_ZoneManager_createZoneRequest cb__, string playerId, string gameServerId, int mapTemplateId, string instanceId, bool force, string data)
        {
            createZoneRequest_async(cb__, playerId, gameServerId, mapTemplateId, instanceId, force, data, null);
        }

        public abstract void createZoneRequest_async(AMD_ZoneManager_createZoneRequest cb__, string playerId, string gameServerId, int mapTemplateId, string instanceId, bool force, string data, Ice.Current current__);

        public void destroyZoneRequest_async(AMD_ZoneManager_destroyZoneRequest cb__, string instanceId)
        {
            destroyZoneRequest_async(cb__, instanceId, null);
        }

        public abstract void destroyZoneRequest_async(AMD_ZoneManager_destroyZoneRequest cb__, string instanceId, Ice.Current current__);

        public void clearAllPlayersRequest_async(AMD_ZoneManager_clearAllPlayersRequest cb__)
        {
            clearAllPlayersRequest_async(cb__, null);
        }

        public abstract void clearAllPlayersRequest_async(AMD_ZoneManager_clearAllPlayersRequest cb__, Ice.Current current__);

        public void getAllPlayerCountRequest_async(AMD_ZoneManager_getAllPlayerCountRequest cb__)
        {
            getAllPlayerCountRequest_async(cb__, null);
        }

        public abstract void getAllPlayerCountRequest_async(AMD_ZoneManager_getAllPlayerCountRequest cb__, Ice.Current current__);

        public void playerEnterRequest_async(AMD_ZoneManager_playerEnterRequest cb__, string playerId, string instanceId, string data)
        {
            playerEnterRequest_async(cb__, playerId, instanceId, data, null);
        }

        public abstract void playerEnterRequest_async(AMD_ZoneManager_playerEnterRequest cb__, string playerId, string instanceId, string data, Ice.Current current__);

        public void playerLeaveRequest_async(AMD_ZoneManager_playerLeaveRequest cb__, string playerId, string instanceId, bool keepObject)
        {
            playerLeaveRequest_async(cb__, playerId, instanceId, keepObject, null);
        }

        public abstract void playerLeaveRequest_async(AMD_ZoneManager_playerLeaveRequest cb__, string playerId, string instanceId, bool keepObject, Ice.Current current__);

        public void playerNetStateChanged_async(AMD_ZoneManager_playerNetStateChanged cb__, string playerId, string state)
        {
            playerNetStateChanged_async(cb__, playerId, state, null);
        }

        public abstract void playerNetStateChanged_async(AMD_ZoneManager_playerNetStateChanged cb__, string playerId, string state, Ice.Current current__);

        public void getServerState_async(AMD_ZoneManager_getServerState cb__, string serverId)
        {
            getServerState_async(cb__, serverId, null);
        }

        public abstract void getServerState_async(AMD_ZoneManager_getServerState cb__, string serverId, Ice.Current current__);

        public void registerGameServer_async(AMD_ZoneManager_registerGameServer cb__, int serverid, int crossid)
        {
            registerGameServer_async(cb__, serverid, crossid, null);
        }

        public abstract void registerGameServer_async(AMD_ZoneManager_registerGameServer cb__, int serverid, int crossid, Ice.Current current__);

        public void getUnitHP_async(AMD_ZoneManager_getUnitHP cb__, string instanceId, int objectId)
        {
            getUnitHP_async(cb__, instanceId, objectId, null);
        }

        public abstract void getUnitHP_async(AMD_ZoneManager_getUnitHP cb__, string instanceId, int objectId, Ice.Current current__);

        #endregion

        #region Slice type-related members

        private static readonly string[] ids__ = { "::BattleIce::ZoneManager", "::Ice::Object" };

        public override string[] ice_ids()
        {
            return ids__;
        }

        #endregion

        #region Operation dispatch

        /// <summary>
        /// Reads the operation's parameters in Slice order; the amd operations answer through their callback.
        /// </summary>
        public override bool dispatch__(IceInternal.Incoming inS__, Ice.Current current__)
        {
            Ice.InputStream is__ = inS__.startReadParams();
            switch (current__.operation)
            {
                case "setCallback":
                {
                    Ice.Identity ident = new Ice.Identity();
                    ident.read__(is__);
                    string srvUUID = is__.readString();
                    int ret__ = setCallback(ident, srvUUID, current__);
                    inS__.ok(os__ => os__.writeInt(ret__));
                    return true;
                }
                case "createZoneRequest":
                {
                    string playerId = is__.readString();
                    string gameServerId = is__.readString();
                    int mapTemplateId = is__.readInt();
                    string instanceId = is__.readString();
                    bool force = is__.readBool();
                    string data = is__.readString();
                    createZoneRequest_async(new _AMD_ZoneManager_int(inS__), playerId, gameServerId, mapTemplateId, instanceId, force, data, current__);
                    return true;
                }
                case "destroyZoneRequest":
                {
                    string instanceId = is__.readString();
                    destroyZoneRequest_async(new _AMD_ZoneManager_void(inS__), instanceId, current__);
                    return true;
                }
                case "clearAllPlayersRequest":
                {
                    clearAllPlayersRequest_async(new _AMD_ZoneManager_void(inS__), current__);
                    return true;
                }
                case "getAllPlayerCountRequest":
                {
                    getAllPlayerCountRequest_async(new _AMD_ZoneManager_int(inS__), current__);
                    return true;
                }
                case "playerEnterRequest":
                {
                    string playerId = is__.readString();
                    string instanceId = is__.readString();
                    string data = is__.readString();
                    playerEnterRequest_async(new _AMD_ZoneManager_void(inS__), playerId, instanceId, data, current__);
                    return true;
                }
                case "playerLeaveRequest":
                {
                    string playerId = is__.readString();
                    string instanceId = is__.readString();
                    bool keepObject = is__.readBool();
                    playerLeaveRequest_async(new _AMD_ZoneManager_void(inS__), playerId, instanceId, keepObject, current__);
                    return true;
                }
                case "playerNetStateChanged":
                {
                    string playerId = is__.readString();
                    string state = is__.readString();
                    playerNetStateChanged_async(new _AMD_ZoneManager_void(inS__), playerId, state, current__);
                    return true;
                }
                case "getServerState":
                {
                    string serverId = is__.readString();
                    getServerState_async(new _AMD_ZoneManager_string(inS__), serverId, current__);
                    return true;
                }
                case "registerGameServer":
                {
                    int serverid = is__.readInt();
                    int crossid = is__.readInt();
                    registerGameServer_async(new _AMD_ZoneManager_string(inS__), serverid, crossid, current__);
                    return true;
                }
                case "getUnitHP":
                {
                    string instanceId = is__.readString();
                    int objectId = is__.readInt();
                    getUnitHP_async(new _AMD_ZoneManager_int(inS__), instanceId, objectId, current__);
                    return true;
                }
            }
            return base.dispatch__(inS__, current__);
        }

        #endregion
    }

    /// <summary>
    /// AMD callback of the operations that return nothing.
    /// </summary>
    class _AMD_ZoneManager_void : IceInternal.IncomingAsync, AMD_ZoneManager_destroyZoneRequest, AMD_ZoneManager_clearAllPlayersRequest,
        AMD_ZoneManager_playerEnterRequest, AMD_ZoneManager_playerLeaveRequest, AMD_ZoneManager_playerNetStateChanged
    {
        public _AMD_ZoneManager_void(IceInternal.Incoming inc) : base(inc)
        {
        }

        public void ice_response()
        {
            ok__(null);
        }
    }

    /// <summary>
    /// AMD callback of the operations that return an int.
    /// </summary>
    class _AMD_ZoneManager_int : IceInternal.IncomingAsync, AMD_ZoneManager_createZoneRequest, AMD_ZoneManager_getAllPlayerCountRequest, AMD_ZoneManager_getUnitHP
    {
        public _AMD_ZoneManager_int(IceInternal.Incoming inc) : base(inc)
        {
        }

        public void ice_response(int ret__)
        {
            ok__(os__ => os__.writeInt(ret__));
        }
    }

    /// <summary>
    /// AMD callback of the operations that return a string.
    /// </summary>
    class _AMD_ZoneManager_string : IceInternal.IncomingAsync, AMD_ZoneManager_getServerState, AMD_ZoneManager_registerGameServer
    {
        public _AMD_ZoneManager_string(IceInternal.Incoming inc) : base(inc)
        {
        }

        public void ice_response(string ret__)
        {
            ok__(os__ => os__.writeString(ret__));
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public sealed class ZoneManagerCallbackPrxHelper : Ice.ObjectPrxHelperBase, ZoneManagerCallbackPrx
    {
        #region Synchronous operations

        public void eventNotify(string eventType, string msg)
        {
            eventNotify(eventType, msg, null);
        }

        public void eventNotify(string eventType, string msg, Dictionary<string, string> ctx__)
        {
            invoke__("eventNotify", 0, ctx__, os__ =>
            {
                os__.writeString(eventType);
                os__.writeString(msg);
            });
        }

        #endregion

        #region Asynchronous operations

        public Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify> begin_eventNotify(string eventType, string msg)
        {
            return begin_eventNotify__(eventType, msg, null, null, null);
        }

        public Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify> begin_eventNotify(string eventType, string msg, Dictionary<string, string> ctx__)
        {
            return begin_eventNotify__(eventType, msg, ctx__, null, null);
        }

        public Ice.AsyncResult begin_eventNotify(string eventType, string msg, Ice.AsyncCallback cb__, object cookie__)
        {
            return begin_eventNotify__(eventType, msg, null, cb__, cookie__);
        }

        public Ice.AsyncResult begin_eventNotify(string eventType, string msg, Dictionary<string, string> ctx__, Ice.AsyncCallback cb__, object cookie__)
        {
            return begin_eventNotify__(eventType, msg, ctx__, cb__, cookie__);
        }

        private Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify> begin_eventNotify__(string eventType, string msg, Dictionary<string, string> ctx__, Ice.AsyncCallback cb__, object cookie__)
        {
            return new Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify>(Task.Run(() => eventNotify(eventType, msg, ctx__)), cb__, cookie__);
        }

        public void end_eventNotify(Ice.AsyncResult r__)
        {
            r__.wait__();
        }

        #endregion

        #region Checked and unchecked cast operations

        public static ZoneManagerCallbackPrx uncheckedCast(Ice.ObjectPrx b)
        {
            if (b == null)
            {
                return null;
            }
            ZoneManagerCallbackPrxHelper h = new ZoneManagerCallbackPrxHelper();
            h.copyFrom__(b);
            return h;
        }

        #endregion
    }
}

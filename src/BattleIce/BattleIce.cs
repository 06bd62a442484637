namespace BattleIce
{
    using Ice = global::Ice;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManagerOperationsNC_
    {
        int setCallback(Ice.Identity ident, string srvUUID);

        void createZoneRequest_async(AMD_ZoneManager_createZoneRequest cb__,
                                     string playerId,
                                     string gameServerId,
                                     int mapTemplateId,
                                     string instanceId,
                                     bool force,
                                     string data);

        void destroyZoneRequest_async(AMD_ZoneManager_destroyZoneRequest cb__,
                                      string instanceId);

        void clearAllPlayersRequest_async(AMD_ZoneManager_clearAllPlayersRequest cb__);

        void getAllPlayerCountRequest_async(AMD_ZoneManager_getAllPlayerCountRequest cb__);

        void playerEnterRequest_async(AMD_ZoneManager_playerEnterRequest cb__,
                                      string playerId,
                                      string instanceId,
                                      string data);

        void playerLeaveRequest_async(AMD_ZoneManager_playerLeaveRequest cb__,
                                      string playerId,
                                      string instanceId,
                                      bool keepObject);

        void playerNetStateChanged_async(AMD_ZoneManager_playerNetStateChanged cb__,
                                         string playerId,
                                         string state);
                                        
        void getServerState_async(AMD_ZoneManager_getServerState cb__,
                                  string serverId);
                                      
        void registerGameServer_async(AMD_ZoneManager_registerGameServer cb__,
                                      int serverid,
                                      int crossid);

        void getUnitHP_async(AMD_ZoneManager_getUnitHP cb__,
                             string instanceId,
                             int objectId);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManagerOperations_
    {
        int setCallback(Ice.Identity ident, string srvUUID, Ice.Current current__);

        void createZoneRequest_async(AMD_ZoneManager_createZoneRequest cb__,
                                     string playerId,
                                     string gameServerId,
                                     int mapTemplateId,
                                     string instanceId,
                                     bool force,
                                     string data,
                                     Ice.Current current__);

        void destroyZoneRequest_async(AMD_ZoneManager_destroyZoneRequest cb__,
                                      string instanceId,
                                      Ice.Current current__);

        void clearAllPlayersRequest_async(AMD_ZoneManager_clearAllPlayersRequest cb__,
                                          Ice.Current current__);

        void getAllPlayerCountRequest_async(AMD_ZoneManager_getAllPlayerCountRequest cb__,
                                            Ice.Current current__);

        void playerEnterRequest_async(AMD_ZoneManager_playerEnterRequest cb__,
                                      string playerId,
                                      string instanceId,
                                      string data,
                                      Ice.Current current__);

        void playerLeaveRequest_async(AMD_ZoneManager_playerLeaveRequest cb__,
                                      string playerId,
                                      string instanceId,
                                      bool keepObject,
                                      Ice.Current current__);

        void playerNetStateChanged_async(AMD_ZoneManager_playerNetStateChanged cb__,
                                         string playerId,
                                         string state,
                                         Ice.Current current__);

        void getServerState_async(AMD_ZoneManager_getServerState cb__,
                                  string serverId,
                                  Ice.Current current__);

        void registerGameServer_async(AMD_ZoneManager_registerGameServer cb__,
                   int serverid,
                   int crossid,
                   Ice.Current current__);

        void getUnitHP_async(AMD_ZoneManager_getUnitHP cb__,
                             string instanceId,
                             int objectId,
                             Ice.Current current__);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManagerCallbackOperationsNC_
    {
        void eventNotify(string eventType, string msg);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManagerCallbackOperations_
    {
        void eventNotify(string eventType, string msg, Ice.Current current__);
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_createZoneRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_createZoneRequest : Ice.AMDCallback
    {
        void ice_response(int ret__);
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_destroyZoneRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_destroyZoneRequest : Ice.AMDCallback
    {
        void ice_response();
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_clearAllPlayersRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_clearAllPlayersRequest : Ice.AMDCallback
    {
        void ice_response();
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_getAllPlayerCountRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_getAllPlayerCountRequest : Ice.AMDCallback
    {
        void ice_response(int ret__);
    }
                
    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_playerEnterRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_playerEnterRequest : Ice.AMDCallback
    {
        void ice_response();
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_playerLeaveRequest.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_playerLeaveRequest : Ice.AMDCallback
    {
        void ice_response();
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_playerNetStateChanged.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_playerNetStateChanged : Ice.AMDCallback
    {
        void ice_response();
    }
                
    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_getServerState.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_getServerState : Ice.AMDCallback
    {
        void ice_response(string ret__);
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_registerGameServer.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_registerGameServer : Ice.AMDCallback
    {
        void ice_response(string ret__);
    }

    /// <summary>
    /// Generated Interface class for AMCB_ZoneManager_getUnitHP.
    /// </summary>
    [ComVisible(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface AMD_ZoneManager_getUnitHP : Ice.AMDCallback
    {
        void ice_response(int ret__);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public interface ZoneManagerCallbackPrx : Ice.ObjectPrx
    {
        void eventNotify(string eventType, string msg);

        void eventNotify(string eventType, string msg, Dictionary<string, string> ctx__);

        /// <summary>
        /// begin_eventNotify and the end_eventNotify method are part of the Asynchronous Method Invocation (AMI) feature in Ice for .NET.
        /// AMI allows a client to invoke requests asynchronously.
        /// This makes a client more responsive to method invocations, and encourages efficient use of client resources.
        /// AMI also allows more concurrency and can provide for higher throughput in the client, or in the client and server if multiple client requests are delivered to the server in the same TCP message.
        /// </summary>
        Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify> begin_eventNotify(string eventType, string msg);

        /// <summary>
        /// begin_eventNotify and the end_eventNotify method are part of the Asynchronous Method Invocation (AMI) feature in Ice for .NET.
        /// AMI allows a client to invoke requests asynchronously.
        /// This makes a client more responsive to method invocations, and encourages efficient use of client resources.
        /// AMI also allows more concurrency and can provide for higher throughput in the client, or in the client and server if multiple client requests are delivered to the server in the same TCP message.
        /// </summary>
        Ice.AsyncResult<Callback_ZoneManagerCallback_eventNotify> begin_eventNotify(string eventType, string msg, Dictionary<string, string> ctx__);

        /// <summary>
        /// begin_eventNotify and the end_eventNotify method are part of the Asynchronous Method Invocation (AMI) feature in Ice for .NET.
        /// AMI allows a client to invoke requests asynchronously.
        /// This makes a client more responsive to method invocations, and encourages efficient use of client resources.
        /// AMI also allows more concurrency and can provide for higher throughput in the client, or in the client and server if multiple client requests are delivered to the server in the same TCP message.
        /// </summary>
        Ice.AsyncResult begin_eventNotify(string eventType, string msg, Ice.AsyncCallback cb__, object cookie__);

        /// <summary>
        /// begin_eventNotify and the end_eventNotify method are part of the Asynchronous Method Invocation (AMI) feature in Ice for .NET.
        /// AMI allows a client to invoke requests asynchronously.
        /// This makes a client more responsive to method invocations, and encourages efficient use of client resources.
        /// AMI also allows more concurrency and can provide for higher throughput in the client, or in the client and server if multiple client requests are delivered to the server in the same TCP message.
        /// </summary>
        Ice.AsyncResult begin_eventNotify(string eventType, string msg, Dictionary<string, string> ctx__, Ice.AsyncCallback cb__, object cookie__);

        /// <summary>
        /// begin_eventNotify and the end_eventNotify method are part of the Asynchronous Method Invocation (AMI) feature in Ice for .NET.
        /// AMI allows a client to invoke requests asynchronously.
        /// This makes a client more responsive to method invocations, and encourages efficient use of client resources.
        /// AMI also allows more concurrency and can provide for higher throughput in the client, or in the client and server if multiple client requests are delivered to the server in the same TCP message.
        /// </summary>
        void end_eventNotify(Ice.AsyncResult r__);
    }

    /// <summary>
    /// Delegate for passing to begin_eventNotify together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManagerCallback_eventNotify();

    /// <summary>
    /// Delegate for passing to begin_setCallback.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_setCallback(int ret__);

    /// <summary>
    /// Delegate for passing to begin_createZoneRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_createZoneRequest(int ret__);

    /// <summary>
    /// Delegate for passing to begin_destroyZoneRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_destroyZoneRequest();

    /// <summary>
    /// Delegate for passing to begin_clearAllPlayersRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_clearAllPlayersRequest();

    /// <summary>
    /// Delegate for passing to begin_getAllPlayerCountRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_getAllPlayerCountRequest(int ret__);

    /// <summary>
    /// Delegate for passing to begin_playerEnterRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_playerEnterRequest();

    /// <summary>
    /// Delegate for passing to begin_playerLeaveRequest together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_playerLeaveRequest();

    /// <summary>
    /// Delegate for passing to begin_playerNetStateChanged together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_playerNetStateChanged();

    /// <summary>
    /// Delegate for passing to begin_getServerState together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_getServerState(string ret__);

    /// <summary>
    /// Delegate for passing to begin_registerGameServer together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_registerGameServer(string ret__);

    /// <summary>
    /// Delegate for passing to begin_getUnitHP together with proxy's
    /// ice_response and ice_exception methods.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("slice2cs", "3.6.4")]
    public delegate void Callback_ZoneManager_getUnitHP(int ret__);

}

/*
 * Contract for a zone service: starting and stopping it, creating and destroying zone instances,
 * moving players in and out, forwarding raw player messages and answering state queries. Most
 * operations report their results asynchronously through callbacks rather than return values.
 */
using System;


namespace Pomelo
{
    public interface IZone
    {
        void Start(ZoneConfig zoneConfig);
        void onNetReconnect(string connetorId, IFastSession session);
        void Stop();
        void SetCallBack(string gameSrvId);

        /// <summary>
        /// Success and failure go to separate callbacks here, unlike the other callback-taking
        /// methods, which pass an Exception alongside the result.
        /// </summary>
        void CreateZone(string playerId, string gameServerId, int mapTemplateId, string instanceId, bool forceCreate, string data, Action<int> cb, Action<Exception> err);
        void DestroyZone(string instanceId, Action<Exception, object> cb);


        void PlayerEnter(string playerId, string instanceId, string data, Action<Exception, object> cb);
        void PlayerLeave(string playerId, string instanceId, bool keepObject, Action<Exception, object> cb);
        void PlayerNetStateChanged(string playerId, string state);


        void ClearAllPlayers(Action<Exception, object> cb);
        void GetAllPlayerCount(Action<Exception, int> cb);


        void PlayerReceive(string playerId, byte[] msg);


        void GetServerState(string serverID, Action<Exception, object> cb);

        void RegisterGameServer(int serverId, int crossId, Action<Exception, string> cb);


        void GetUnitHP(string instanceId, int objectId, Action<Exception, int> cb);
    }
}

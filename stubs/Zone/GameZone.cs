// Stand-in for the game's zone (a game's server is not rebuilt): keeps zones and players in memory and
// answers every IZone call from what it was sent.
using System;
using System.Collections.Generic;
using CommonLang.Log;
using Newtonsoft.Json;
using Pomelo;

namespace StandInZone
{
    public class GameZone : IZone
    {
        class Instance
        {
            public string gameServerId;
            public int nextObjectId = 1;
            public Dictionary<int, int> unitHP = new Dictionary<int, int>();
        }

        class Player
        {
            public string instanceId;
            public int objectId;
            public string state = "";
        }

        private Logger log = LoggerFactory.GetLogger("GameZone");
        private Logger monitor = LoggerFactory.GetLogger("monitor");
        private readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>();
        private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

        public void Start(ZoneConfig zoneConfig)
        {
            log.Info("zone started, assets at " + zoneConfig.assetPath);
        }

        public void Stop()
        {
            lock (instances)
            {
                instances.Clear();
                players.Clear();
            }
            log.Info("zone stopped");
        }

        public void onNetReconnect(string connetorId, IFastSession session)
        {
            log.Info("connector " + connetorId + " bound: " + session.GetDescribe());
        }

        public void SetCallBack(string gameSrvId)
        {
            log.Info("game server " + gameSrvId + " bound its callback");
        }

        /// <summary>
        /// Answers the number of zones running; an existing zone is replaced only when forced.
        /// </summary>
        public void CreateZone(string playerId, string gameServerId, int mapTemplateId, string instanceId, bool forceCreate, string data, Action<int> cb, Action<Exception> err)
        {
            int count;
            lock (instances)
            {
                if (instances.ContainsKey(instanceId) && !forceCreate)
                {
                    err(new Exception("zone " + instanceId + " already exists"));
                    return;
                }
                RemovePlayers(instanceId);
                instances[instanceId] = new Instance { gameServerId = gameServerId };
                count = instances.Count;
            }
            cb(count);
        }

        /// <summary>
        /// Removes the zone and its players, then tells its game server with the event "zoneDestroyed".
        /// </summary>
        public void DestroyZone(string instanceId, Action<Exception, object> cb)
        {
            Instance instance;
            lock (instances)
            {
                if (!instances.TryGetValue(instanceId, out instance))
                {
                    cb(new Exception("no zone " + instanceId), null);
                    return;
                }
                instances.Remove(instanceId);
                RemovePlayers(instanceId);
            }
            Notify(instance.gameServerId, "zoneDestroyed", JsonConvert.SerializeObject(new { instanceId }));
            cb(null, null);
        }

        private void RemovePlayers(string instanceId)
        {
            var gone = new List<string>();
            foreach (var pair in players)
            {
                if (pair.Value.instanceId == instanceId)
                {
                    gone.Add(pair.Key);
                }
            }
            gone.ForEach(id => players.Remove(id));
        }

        /// <summary>
        /// A notification that the game server's callback cannot take is queued, to be resent when it binds again.
        /// </summary>
        private void Notify(string gameServerId, string name, string json)
        {
            ICEZoneSession session = IceManager.instance().getCallback(gameServerId);
            if (session == null)
            {
                log.Warn("no callback bound for game server " + gameServerId + ", " + name + " dropped");
                return;
            }
            try
            {
                session.callback.eventNotify(name, json);
            }
            catch (Exception e)
            {
                log.Warn("eventNotify " + name + " to " + gameServerId + " failed, queued: " + e.Message);
                session.notifyFailData.Enqueue(new ICENotifyData(name, json));
            }
        }

        /// <summary>
        /// The player gets a unit in the zone, whose HP is the enter data read as a number.
        /// </summary>
        public void PlayerEnter(string playerId, string instanceId, string data, Action<Exception, object> cb)
        {
            lock (instances)
            {
                Instance instance;
                if (!instances.TryGetValue(instanceId, out instance))
                {
                    cb(new Exception("no zone " + instanceId), null);
                    return;
                }
                int hp;
                int.TryParse(data, out hp);
                int objectId = instance.nextObjectId++;
                instance.unitHP[objectId] = hp;
                players[playerId] = new Player { instanceId = instanceId, objectId = objectId };
            }
            cb(null, null);
        }

        /// <summary>
        /// The player leaves; its unit stays in the zone when keepObject is set.
        /// </summary>
        public void PlayerLeave(string playerId, string instanceId, bool keepObject, Action<Exception, object> cb)
        {
            lock (instances)
            {
                Player player;
                if (!players.TryGetValue(playerId, out player) || player.instanceId != instanceId)
                {
                    cb(new Exception("no player " + playerId + " in zone " + instanceId), null);
                    return;
                }
                players.Remove(playerId);
                if (!keepObject)
                {
                    instances[instanceId].unitHP.Remove(player.objectId);
                }
            }
            cb(null, null);
        }

        public void PlayerNetStateChanged(string playerId, string state)
        {
            lock (instances)
            {
                Player player;
                if (!players.TryGetValue(playerId, out player))
                {
                    throw new Exception("no player " + playerId);
                }
                player.state = state;
            }
        }

        public void ClearAllPlayers(Action<Exception, object> cb)
        {
            lock (instances)
            {
                players.Clear();
            }
            cb(null, null);
        }

        public void GetAllPlayerCount(Action<Exception, int> cb)
        {
            int count;
            lock (instances)
            {
                count = players.Count;
            }
            cb(null, count);
        }

        /// <summary>
        /// Sends the message back to the player's game server connector.
        /// </summary>
        public void PlayerReceive(string playerId, byte[] msg)
        {
            Player player;
            string gameServerId = null;
            lock (instances)
            {
                if (players.TryGetValue(playerId, out player))
                {
                    gameServerId = instances[player.instanceId].gameServerId;
                }
            }
            IFastSession session = gameServerId == null ? null : FastStream.instance().GetSessionByID(gameServerId);
            if (session == null)
            {
                log.Warn("message for player " + playerId + " dropped: no player or no connector");
                return;
            }
            FastStream.instance().Send(session, playerId, player.instanceId, new ArraySegment<byte>(msg));
        }

        /// <summary>
        /// The state: the server id asked for, the zones running and each player's net state. It also goes to the monitor log.
        /// </summary>
        public void GetServerState(string serverID, Action<Exception, object> cb)
        {
            var state = new Dictionary<string, object>();
            lock (instances)
            {
                var states = new Dictionary<string, string>();
                foreach (var pair in players)
                {
                    states[pair.Key] = pair.Value.state;
                }
                state["serverId"] = serverID;
                state["zones"] = instances.Count;
                state["players"] = states;
            }
            monitor.Info(state);
            cb(null, state);
        }

        /// <summary>
        /// Answers "serverId:crossId".
        /// </summary>
        public void RegisterGameServer(int serverId, int crossId, Action<Exception, string> cb)
        {
            cb(null, serverId + ":" + crossId);
        }

        public void GetUnitHP(string instanceId, int objectId, Action<Exception, int> cb)
        {
            int hp = 0;
            lock (instances)
            {
                Instance instance;
                if (!instances.TryGetValue(instanceId, out instance) || !instance.unitHP.TryGetValue(objectId, out hp))
                {
                    cb(new Exception("no unit " + objectId + " in zone " + instanceId), 0);
                    return;
                }
            }
            cb(null, hp);
        }
    }
}

// Stand-in for Photon's servers (Photon Cloud: master, game and chat servers), not the real
// Photon Server: a loopback relay that lets several game processes on this machine share rooms.
// It keeps the connected clients, the rooms (name, MaxPlayers, IsOpen, IsVisible, custom
// properties, players in join order with actor ids and their custom properties, master = lowest
// actor id unless set), the count of players online; it relays property changes, RPCs and chat.
// Wire format: see stubs/Photon/Protocol.cs.
//   dotnet run --project stubs/PhotonServer [port]      (default port 5055, 127.0.0.1 only)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;

namespace PhotonServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5055;
            if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
            {
                Console.Error.WriteLine("usage: PhotonServer [port]");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("PhotonServer: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("PhotonServer listening on 127.0.0.1:" + port);
            var server = new Server();
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (SocketException) { continue; }
                server.Accept(tcp);
            }
        }
    }

    sealed class Client
    {
        public int Serial;
        public WireChannel Channel;
        /// <summary>"pun" or "chat" after the first message.</summary>
        public string Kind;
        public string UserId;
        public string Nick;
        public ServerRoom Room;
        public Actor Actor;
        public readonly HashSet<string> ChatChannels = new HashSet<string>();
        public int Status;

        public override string ToString()
        {
            return "#" + Serial + " (" + (Kind ?? "new") + " " + (UserId ?? "?") + ")";
        }
    }

    sealed class Actor
    {
        public int Id;
        public string Nick;
        public Client Client;
        public readonly Hashtable Props = new Hashtable();

        public JObject Describe()
        {
            return new JObject { ["id"] = Id, ["nick"] = Nick, ["user"] = Client.UserId, ["props"] = Wire.Encode(Props) };
        }
    }

    sealed class ServerRoom
    {
        public string Name;
        public int MaxPlayers;
        public bool IsOpen, IsVisible;
        public readonly Hashtable Props = new Hashtable();
        public readonly List<Actor> Players = new List<Actor>();
        public int NextActor = 1;
        public int MasterId;

        public bool Full
        {
            get { return MaxPlayers > 0 && Players.Count >= MaxPlayers; }
        }

        public Actor Find(int id)
        {
            return Players.Find(a => a.Id == id);
        }
    }

    sealed class Server
    {
        // Photon's error codes for room operations.
        const int GameDoesNotExist = 32758, NoRandomMatchFound = 32760, GameClosed = 32764, GameFull = 32765, GameIdAlreadyExists = 32766, InvalidOperation = -2;

        readonly object gate = new object();
        readonly List<Client> clients = new List<Client>();
        /// <summary>Rooms in creation order (join random takes the oldest that fits).</summary>
        readonly List<ServerRoom> rooms = new List<ServerRoom>();
        int serial;
        int lastOnline = -1;

        public void Accept(TcpClient tcp)
        {
            var client = new Client { Channel = new WireChannel(tcp) };
            lock (gate)
            {
                client.Serial = ++serial;
                clients.Add(client);
            }
            Log(client + " connected from " + client.Channel.RemoteEndPoint);
            client.Channel.Start(msg => Handle(client, msg), reason => Drop(client, reason));
        }

        static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
        }

        void Handle(Client client, JObject msg)
        {
            lock (gate)
            {
                try
                {
                    Dispatch(client, msg);
                }
                catch (Exception e)
                {
                    Log(client + " bad message " + msg.ToString(Newtonsoft.Json.Formatting.None) + ": " + e.Message);
                }
            }
        }

        void Drop(Client client, string reason)
        {
            lock (gate)
            {
                if (!clients.Remove(client)) return;
                Log(client + " disconnected: " + reason);
                if (client.Room != null) LeaveRoom(client);
                client.Channel.Close();
                SendStats();
            }
        }

        void Dispatch(Client c, JObject msg)
        {
            string op = (string)msg["op"];
            if (c.Kind == null)
            {
                if (op == "hello") Hello(c, msg);
                else if (op == "chello") ChatHello(c, msg);
                else Log(c + " sent " + op + " before hello; ignored");
                return;
            }
            if (c.Kind == "chat")
            {
                switch (op)
                {
                    case "sub": Subscribe(c, msg); break;
                    case "unsub": Unsubscribe(c, msg); break;
                    case "pub": Publish(c, msg); break;
                    case "priv": Private(c, msg); break;
                    // The status is only stored and never forwarded, unlike Photon Chat, which
                    // sends status changes to the user's friends.
                    case "status": c.Status = (int)msg["status"]; break;
                    default: Log(c + " unknown chat op " + op); break;
                }
                return;
            }
            switch (op)
            {
                case "create": Create(c, msg); break;
                case "join": Join(c, msg); break;
                case "random": JoinRandom(c, msg); break;
                case "leave": Leave(c); break;
                case "setroom": SetRoom(c, msg); break;
                case "setplayer": SetPlayer(c, msg); break;
                case "setmaster": SetMaster(c, msg); break;
                case "rpc": Rpc(c, msg); break;
                default: Log(c + " unknown op " + op); break;
            }
        }

        #region connect

        void Hello(Client c, JObject msg)
        {
            c.Kind = "pun";
            // The version in hello is only logged, so clients of every game version share the same
            // rooms, unlike Photon, where players with different game versions are kept apart.
            c.UserId = string.IsNullOrEmpty((string)msg["user"]) ? Guid.NewGuid().ToString() : (string)msg["user"];
            c.Nick = (string)msg["nick"];
            // Custom authentication (e.g. Facebook with user id and token) is accepted as given.
            Log(c + " hello: nick '" + c.Nick + "', version " + (string)msg["version"] + ", auth " + (string)msg["auth"] +
                ((msg["params"] as JObject)?.ContainsKey("token") == true ? " with token" : string.Empty));
            var welcome = Wire.Msg("welcome");
            welcome["user"] = c.UserId;
            welcome["online"] = OnlineCount();
            c.Channel.Send(welcome);
            SendLobby(c);
            SendStats();
        }

        void ChatHello(Client c, JObject msg)
        {
            c.Kind = "chat";
            c.UserId = string.IsNullOrEmpty((string)msg["user"]) ? Guid.NewGuid().ToString() : (string)msg["user"];
            Log(c + " chat hello");
            var welcome = Wire.Msg("cwelcome");
            welcome["user"] = c.UserId;
            c.Channel.Send(welcome);
        }

        int OnlineCount()
        {
            return clients.Count(x => x.Kind == "pun");
        }

        void SendStats()
        {
            int online = OnlineCount();
            if (online == lastOnline) return;
            lastOnline = online;
            var stats = Wire.Msg("stats");
            stats["online"] = online;
            foreach (var x in clients.Where(x => x.Kind == "pun")) x.Channel.Send(stats);
        }

        void SendLobby(Client c)
        {
            var lobby = Wire.Msg("lobby");
            // The lobby message carries only the number of visible rooms, while Photon's master
            // server sends the list of rooms with their names and player counts.
            lobby["rooms"] = rooms.Count(r => r.IsVisible);
            c.Channel.Send(lobby);
        }

        /// <summary>Tells the clients in the lobby that the list of visible rooms changed.</summary>
        void LobbyChanged()
        {
            foreach (var x in clients.Where(x => x.Kind == "pun" && x.Room == null)) SendLobby(x);
        }

        #endregion

        #region rooms

        void Fail(Client c, string of, int code, string text)
        {
            var fail = Wire.Msg("fail");
            fail["of"] = of;
            fail["code"] = code;
            fail["msg"] = text;
            c.Channel.Send(fail);
            Log(c + " " + of + " failed: " + text);
        }

        bool CanJoin(Client c, string of)
        {
            if (c.Room == null) return true;
            Fail(c, of, InvalidOperation, "Already in room '" + c.Room.Name + "'");
            return false;
        }

        void Create(Client c, JObject msg)
        {
            if (!CanJoin(c, "create")) return;
            string name = (string)msg["room"];
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
            if (rooms.Any(r => r.Name == name))
            {
                Fail(c, "create", GameIdAlreadyExists, "A game with the name '" + name + "' already exists");
                return;
            }
            var room = new ServerRoom
            {
                Name = name,
                MaxPlayers = (int)msg["max"],
                IsOpen = (bool)msg["open"],
                IsVisible = (bool)msg["visible"]
            };
            Wire.Merge(room.Props, Wire.DecodeTable(msg["props"]));
            rooms.Add(room);
            Log(c + " created room '" + name + "' (max " + room.MaxPlayers + (room.IsVisible ? ", visible" : ", hidden") + ")");
            Enter(c, room, msg, true);
        }

        void Join(Client c, JObject msg)
        {
            if (!CanJoin(c, "join")) return;
            string name = (string)msg["room"];
            var room = rooms.Find(r => r.Name == name);
            if (room == null) Fail(c, "join", GameDoesNotExist, "Game '" + name + "' does not exist");
            else if (!room.IsOpen) Fail(c, "join", GameClosed, "Game '" + name + "' is closed");
            else if (room.Full) Fail(c, "join", GameFull, "Game '" + name + "' is full");
            else Enter(c, room, msg, false);
        }

        void JoinRandom(Client c, JObject msg)
        {
            if (!CanJoin(c, "random")) return;
            // The oldest open, visible, non-full room is taken, and the message's other fields are
            // not used to filter, whereas Photon's JoinRandomRoom can filter by expected custom
            // properties and max players.
            var room = rooms.Find(r => r.IsOpen && r.IsVisible && !r.Full);
            if (room == null) Fail(c, "random", NoRandomMatchFound, "No match found");
            else Enter(c, room, msg, false);
        }

        void Enter(Client c, ServerRoom room, JObject msg, bool created)
        {
            var actor = new Actor { Id = room.NextActor++, Nick = (string)msg["nick"] ?? c.Nick, Client = c };
            Wire.Merge(actor.Props, Wire.DecodeTable(msg["pprops"]));
            c.Nick = actor.Nick;
            c.Room = room;
            c.Actor = actor;
            room.Players.Add(actor);
            if (room.Players.Count == 1) room.MasterId = actor.Id;

            var joined = Wire.Msg("joined");
            joined["room"] = room.Name;
            joined["max"] = room.MaxPlayers;
            joined["open"] = room.IsOpen;
            joined["visible"] = room.IsVisible;
            joined["props"] = Wire.Encode(room.Props);
            joined["actor"] = actor.Id;
            joined["master"] = room.MasterId;
            joined["created"] = created;
            joined["players"] = new JArray(room.Players.Select(a => a.Describe()));
            c.Channel.Send(joined);

            var enter = Wire.Msg("enter");
            enter["player"] = actor.Describe();
            foreach (var other in room.Players.Where(a => a != actor)) other.Client.Channel.Send(enter);
            Log(c + " joined room '" + room.Name + "' as actor " + actor.Id + " ('" + actor.Nick + "'), " + room.Players.Count + " in room, master " + room.MasterId);
            if (room.IsVisible) LobbyChanged();
        }

        void Leave(Client c)
        {
            if (c.Room == null) return;
            LeaveRoom(c);
            c.Channel.Send(Wire.Msg("left"));
            SendLobby(c);
        }

        /// <summary>Takes the client out of its room, tells the others (with the master, the lowest
        /// actor id if the master left) and drops the room when it is empty.</summary>
        void LeaveRoom(Client c)
        {
            var room = c.Room;
            var actor = c.Actor;
            c.Room = null;
            c.Actor = null;
            room.Players.Remove(actor);
            if (room.Players.Count == 0)
            {
                rooms.Remove(room);
                Log(c + " left room '" + room.Name + "'; room closed");
            }
            else
            {
                if (room.MasterId == actor.Id) room.MasterId = room.Players.Min(a => a.Id);
                var leave = Wire.Msg("leave");
                leave["actor"] = actor.Id;
                leave["master"] = room.MasterId;
                foreach (var other in room.Players) other.Client.Channel.Send(leave);
                Log(c + " left room '" + room.Name + "', " + room.Players.Count + " in room, master " + room.MasterId);
            }
            if (room.IsVisible) LobbyChanged();
        }

        void SetRoom(Client c, JObject msg)
        {
            var room = c.Room;
            if (room == null) return;
            var update = Wire.Msg("roomprops");
            bool listChanged = false;
            if (msg["props"] != null)
            {
                var changes = Wire.DecodeTable(msg["props"]);
                Wire.Merge(room.Props, changes);
                update["props"] = Wire.Encode(changes);
            }
            if (msg["open"] != null)
            {
                room.IsOpen = (bool)msg["open"];
                update["open"] = room.IsOpen;
                listChanged = true;
            }
            if (msg["visible"] != null)
            {
                room.IsVisible = (bool)msg["visible"];
                update["visible"] = room.IsVisible;
                listChanged = true;
            }
            foreach (var other in room.Players.Where(a => a.Client != c)) other.Client.Channel.Send(update);
            if (listChanged) LobbyChanged();
        }

        void SetPlayer(Client c, JObject msg)
        {
            var room = c.Room;
            if (room == null) return;
            var target = room.Find((int)msg["actor"]);
            if (target == null) return;
            var changes = Wire.DecodeTable(msg["props"]);
            Wire.Merge(target.Props, changes);
            var update = Wire.Msg("playerprops");
            update["actor"] = target.Id;
            update["props"] = Wire.Encode(changes);
            foreach (var other in room.Players.Where(a => a.Client != c)) other.Client.Channel.Send(update);
        }

        void SetMaster(Client c, JObject msg)
        {
            var room = c.Room;
            if (room == null) return;
            var target = room.Find((int)msg["actor"]);
            if (target == null || target.Id == room.MasterId) return;
            room.MasterId = target.Id;
            var master = Wire.Msg("master");
            master["actor"] = target.Id;
            foreach (var a in room.Players) a.Client.Channel.Send(master);
            Log(c + " made actor " + target.Id + " master of '" + room.Name + "'");
        }

        void Rpc(Client c, JObject msg)
        {
            var room = c.Room;
            if (room == null) return;
            var rpc = Wire.Msg("rpc");
            rpc["view"] = msg["view"];
            rpc["method"] = msg["method"];
            rpc["args"] = msg["args"];
            rpc["from"] = c.Actor.Id;
            IEnumerable<Actor> targets;
            var to = msg["to"];
            if (to.Type == JTokenType.Integer) targets = room.Players.Where(a => a.Id == (int)to);
            else if ((string)to == "master") targets = room.Players.Where(a => a.Id == room.MasterId);
            else targets = room.Players.Where(a => a != c.Actor);
            foreach (var a in targets) a.Client.Channel.Send(rpc);
        }

        #endregion

        #region chat

        void Subscribe(Client c, JObject msg)
        {
            var names = (string[])Wire.Decode(msg["channels"]);
            foreach (var name in names)
                if (name != null) c.ChatChannels.Add(name);
            var reply = Wire.Msg("subbed");
            reply["channels"] = Wire.Encode(names);
            c.Channel.Send(reply);
        }

        void Unsubscribe(Client c, JObject msg)
        {
            var names = (string[])Wire.Decode(msg["channels"]);
            foreach (var name in names)
                if (name != null) c.ChatChannels.Remove(name);
            var reply = Wire.Msg("unsubbed");
            reply["channels"] = Wire.Encode(names);
            c.Channel.Send(reply);
        }

        void Publish(Client c, JObject msg)
        {
            string name = (string)msg["channel"];
            var out_ = Wire.Msg("msg");
            out_["channel"] = name;
            out_["sender"] = c.UserId;
            out_["msg"] = msg["msg"];
            foreach (var x in clients.Where(x => x.Kind == "chat" && x.ChatChannels.Contains(name))) x.Channel.Send(out_);
        }

        /// <summary>Delivers to every chat connection of the target user id, and a copy to the sender.</summary>
        void Private(Client c, JObject msg)
        {
            string to = (string)msg["to"];
            var out_ = Wire.Msg("pmsg");
            out_["sender"] = c.UserId;
            out_["msg"] = msg["msg"];
            out_["channel"] = c.UserId + ":" + to;
            var targets = clients.Where(x => x.Kind == "chat" && x.UserId == to).ToList();
            if (!targets.Contains(c)) targets.Add(c);
            foreach (var x in targets) x.Channel.Send(out_);
            Log(c + " private message to '" + to + "' (" + (targets.Count - (targets.Contains(c) ? 1 : 0)) + " connection(s))");
        }

        #endregion
    }
}

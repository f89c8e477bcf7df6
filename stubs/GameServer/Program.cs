// Plain stand-in for the game's server, so that the client can run against it: it is not a
// rebuild of the game's server and holds no game rules beyond registering, relaying, damage and
// the typed health and end commands.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MelroVik;
using UnityEngine;

public static class Program
{
    class Player
    {
        public TcpClient client;
        public string nickname;
        public Vector3 position;
        public float health;
    }

    /// <summary>Payload length by packet type, after the 4-byte type.</summary>
    static readonly int[] sizes = { 48, 28, 33, 16, 17, 12, 4, 4, 4, 1 };
    static readonly Player[] players = new Player[4];
    static readonly Stopwatch clock = Stopwatch.StartNew();

    public static void Main(string[] args)
    {
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 7777);
        listener.Start();
        Console.WriteLine("Game server stand-in listening on " + listener.LocalEndpoint);
        new Thread(ReadCommands) { IsBackground = true }.Start();
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            lock (players)
            {
                int slot = Array.IndexOf(players, null);
                if (slot < 0) { Console.WriteLine("Full: connection refused"); client.Close(); continue; }
                players[slot] = new Player { client = client };
                Console.WriteLine("Slot " + slot + " connected");
                new Thread(() => Serve(slot, client)) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>Typed lines: `health SLOT VALUE` and `end SLOT 1|0`.</summary>
    static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ');
            lock (players)
            {
                if (words.Length != 3 || !int.TryParse(words[1], out int slot) || slot < 0 || slot > 3 || players[slot] == null)
                    Console.WriteLine("Use: health SLOT VALUE, or end SLOT 1|0, for a connected slot");
                else if (words[0] == "health" && float.TryParse(words[2], System.Globalization.CultureInfo.InvariantCulture, out float value))
                    Send(slot, new SetHealthPacket(players[slot].health = value));
                else if (words[0] == "end")
                    Send(slot, new GameEndPacket(words[2] == "1"));
            }
        }
    }

    static void Serve(int slot, TcpClient client)
    {
        try
        {
            NetworkStream stream = client.GetStream();
            byte[] header = new byte[4];
            while (true)
            {
                stream.ReadExactly(header);
                int type = BitConverter.ToInt32(header);
                if (!new[] { 0, 1, 3, 4, 8 }.Contains(type)) { Console.WriteLine("Slot " + slot + " sent type " + type + ": closed"); break; }
                byte[] payload = new byte[sizes[type]];
                stream.ReadExactly(payload);
                using var ms = new MemoryStream(payload);
                using var reader = new BinaryReader(ms);
                BaseInfo packet = type switch { 0 => new SyncTransformPacket(), 1 => new ShootPacket(), 3 => new RTTPacket(), 4 => new RegisterPacket(), _ => new DamagePacket() };
                packet.FromBytes(payload, ms, reader);
                Print("from " + slot, packet);
                lock (players) Handle(slot, packet);
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException || e is ObjectDisposedException) { }
        lock (players)
        {
            client.Close();
            bool registered = players[slot].nickname != null;
            players[slot] = null;
            Console.WriteLine("Slot " + slot + " disconnected");
            if (registered) ToOthers(slot, new DisconnectionPacket(slot));
        }
    }

    static void Handle(int slot, BaseInfo packet)
    {
        Player player = players[slot];
        switch (packet)
        {
            case RegisterPacket register:
                player.nickname = register.nicknameToken;
                player.position = new Vector3(slot * 3, 1.5f, 0);
                player.health = 100;
                Send(slot, new RegisterPacket(player.nickname));
                Send(slot, new PosCorrectionPacket(player.position));
                for (int other = 0; other < players.Length; other++)
                    if (other != slot && players[other]?.nickname != null)
                    {
                        Send(slot, new NewPlayerPacket(other, players[other].nickname, players[other].position));
                        Send(other, new NewPlayerPacket(slot, player.nickname, player.position));
                    }
                break;
            case RTTPacket rtt:
                Send(slot, new RTTPacket(rtt.client_timeStamp, clock.ElapsedMilliseconds));
                break;
            case SyncTransformPacket sync:
                player.position = sync.position;
                sync.id = slot;
                ToOthers(slot, sync);
                break;
            case ShootPacket shot:
                shot.id = slot;
                ToOthers(slot, shot);
                break;
            case DamagePacket damage:
                if (damage.id >= 0 && damage.id < players.Length && players[damage.id]?.nickname != null)
                {
                    Player target = players[damage.id];
                    target.health = Math.Max(0, target.health - 25);
                    Send(damage.id, new SetHealthPacket(target.health));
                }
                break;
        }
    }

    static void ToOthers(int slot, BaseInfo packet)
    {
        for (int other = 0; other < players.Length; other++)
            if (other != slot && players[other]?.nickname != null)
                Send(other, packet);
    }

    static void Send(int slot, BaseInfo packet)
    {
        Print("to " + slot, packet);
        try { players[slot].client.GetStream().Write(packet.ToBytes()); }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { Console.WriteLine("Send to slot " + slot + " failed"); }
    }

    static void Print(string where, BaseInfo packet) =>
        Console.WriteLine(where + ": " + packet.GetType().Name + " " +
            string.Join(", ", packet.GetType().GetFields().Where(f => f.Name != "size").Select(f => f.Name + "=" + f.GetValue(packet))));
}

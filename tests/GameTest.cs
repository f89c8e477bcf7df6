using System.Net;
using System.Net.Sockets;
using MelroVik;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the scenes of example/ through the engine stand-in; the test's own listener plays the
/// game's server.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly int[] sizes = { 48, 28, 33, 16, 17, 12, 4, 4, 4, 1 };
    static readonly Type[] types = { typeof(SyncTransformPacket), typeof(ShootPacket), typeof(NewPlayerPacket), typeof(RTTPacket),
        typeof(RegisterPacket), typeof(PosCorrectionPacket), typeof(DisconnectionPacket), typeof(SetHealthPacket), typeof(DamagePacket), typeof(GameEndPacket) };
    protected TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    protected TcpClient server;
    protected NetworkStream stream;

    protected GameTest()
    {
        Scenes.Install();
        listener.Start();
    }

    public void Dispose()
    {
        Engine.Quit();
        foreach (string axis in new[] { "Horizontal", "Vertical", "Mouse X", "Mouse Y" }) Engine.Axis(axis, 0);
        server?.Close();
        listener.Stop();
        Frames(10);
    }

    protected int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>Runs frames of 1/60 s until the condition holds; false after five seconds.</summary>
    protected static bool Until(Func<bool> condition)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > 5) return false;
            Engine.Frame(1 / 60f);
            Thread.Sleep(1);
        }
        return true;
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) { Engine.Frame(1 / 60f); Thread.Sleep(1); }
    }

    protected static GameObject Find(string name) => Scenes.Find(name);

    /// <summary>Loads the game scene against the listener and takes the registration and clock sync.</summary>
    protected RTTPacket Join(string nickname = "Ann", string token = null)
    {
        (ConnectionInfo.IP, ConnectionInfo.Port, ConnectionInfo.nickname) = ("127.0.0.1", Port.ToString(), nickname);
        Engine.Load(1);
        Frames(1);
        server = listener.AcceptTcpClient();
        stream = server.GetStream();
        stream.ReadTimeout = 5000;
        Assert.Equal(token ?? nickname.PadRight(16, '#'), Read<RegisterPacket>().nicknameToken);
        return Read<RTTPacket>();
    }

    protected T Read<T>() where T : BaseInfo, new()
    {
        int type = BitConverter.ToInt32(ReadBytes(4));
        Assert.Equal(typeof(T), types[type]);
        T packet = new T();
        byte[] payload = ReadBytes(sizes[type]);
        using var ms = new MemoryStream(payload);
        using var reader = new BinaryReader(ms);
        packet.FromBytes(payload, ms, reader);
        return packet;
    }

    /// <summary>Runs frames until the client has sent that many bytes, then reads them.</summary>
    protected byte[] ReadBytes(int count)
    {
        Assert.True(Until(() => server.Available >= count));
        byte[] data = new byte[count];
        stream.ReadExactly(data);
        return data;
    }

    protected void Send(BaseInfo packet) => stream.Write(packet.ToBytes());

    /// <summary>Runs frames, then drops what the client sent meanwhile.</summary>
    protected void Drain(int frames = 10)
    {
        Frames(frames);
        while (server.Available > 0) ReadBytes(server.Available);
    }
}

/*
 * Keeps the TCP connection to the game server: it connects in Awake with ConnectionInfo, sends the
 * register packet and starts clock sync in Start, then reads framed packets, each a 4-byte int
 * type followed by a fixed-size body. Update starts one async Receive at a time; GetPacketType and
 * Receive gather partial reads in incompleteBuffer until a header or body is complete, then
 * InterpretPacket hands the body to PlayerManager, TickRateManager or ConnectionInfo. Sends go
 * through SendNetMessage, which can retry and, for critical messages, disconnect and load scene 2.
 */
using MelroVik;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

/**
 * This class is responsible for connecting to the server and receiving messages
 */
public class NetworkManager : MonoBehaviour
{
    public static NetworkManager instance;

    /// <summary>
    /// Written by Health on death and revive; BulletScript, ShootScript and SyncTransform read it
    /// to stop reporting hits, shots and transforms while dead.
    /// </summary>
    public bool isDead;

    /// <summary>
    /// Used only when ConnectionInfo.Port does not parse as an integer.
    /// </summary>
    [SerializeField] private string serverIP;
    [SerializeField] private int serverPort;

    private TcpClient client;
    private NetworkStream stream;

    /// <summary>
    /// True when no Receive is in progress; Receive clears it before its first await and sets it
    /// again after each step.
    /// </summary>
    private bool awaitingReceive = true;
    /// <summary>
    /// -1 means the 4-byte header for the next packet has not been fully read.
    /// </summary>
    private int currentPacketType = -1;
    private List<byte> incompleteBuffer = new List<byte>();
    /// <summary>
    /// Body length in bytes for each packet type, indexed by type, so valid types are 0 to 9; the 4
    /// header bytes are not included.
    /// </summary>
    private int[] sizes = {48,28,33,16,17,12,4,4,4,1};
    private int currentPacketSize;
    /// <summary>
    /// Bytes of the current header or body already held in incompleteBuffer; Clear resets it to 0.
    /// </summary>
    private int offset;

    private void Update()
    {
        if (awaitingReceive)
            Receive();
    }

    /// <summary>
    /// Each call does at most one header step and one body read. For example, if a type-5 packet
    /// has a 12-byte body and the read returns 8, offset becomes 8 and the next call asks for the
    /// remaining 4; once all 12 are there, the packet is interpreted and Clear starts a new header.
    /// </summary>
    public async void Receive()
    {
        if (client == null || !client.Connected)
            return;

        try
        {
            NetworkStream stream = client.GetStream();

            // Cleared before awaiting, so Update, which keeps running while the read is pending,
            // does not start an overlapping Receive.
            awaitingReceive = false;

            await GetPacketType(client,stream);

            // If the header is still incomplete, this call ends and the next frame continues it.
            if (currentPacketType != -1)
            {
                byte[] buffer = new byte[currentPacketSize - offset];
                int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A zero-byte read means the server closed the connection.
                if (bytesRead == 0)
                {
                    // Client disconnected
                    DisconnectPlayer(client, stream);
                    SceneManager.LoadScene(2);
                    return;
                }

                if (bytesRead < currentPacketSize - offset)
                {
                    Array.Resize(ref buffer, bytesRead);
                    incompleteBuffer.AddRange(buffer);
                    offset += bytesRead;
                }
                else
                {
                    incompleteBuffer.AddRange(buffer);
                    // InterpretPacket gets only the body bytes; Clear then makes the next call
                    // read a new header.
                    InterpretPacket(currentPacketType, incompleteBuffer.ToArray());
                    Clear();
                }

                awaitingReceive = true;
            }
            else
                awaitingReceive = true;
        }
        catch (Exception ex)
        {
            // Any failure, including an unknown packet type, lands here. The client is cleared and
            // awaitingReceive stays false, so Update no longer calls Receive.
            Debug.LogError("HandleClientException: " + ex.Message);

            client = null;
        }
    }


    /// <summary>
    /// Returns at once while a body is pending, so Receive can continue that body. Otherwise it
    /// reads up to 4 - offset header bytes: if 3 arrive, offset becomes 3 and the next call asks
    /// for 1.
    /// </summary>
    public async Task GetPacketType(TcpClient client, NetworkStream stream)
    {
        if (currentPacketType != -1)
            return;

        int packetTypeSize = 4;
        byte[] buffer = new byte[packetTypeSize - offset];
        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
        if (bytesRead == 0)
        {
            // Client disconnected
            DisconnectPlayer(client, stream);
            SceneManager.LoadScene(2);
            return;
        }


        if(bytesRead < packetTypeSize - offset)
        {
            Array.Resize(ref buffer, bytesRead);
            incompleteBuffer.AddRange(buffer);
            offset += bytesRead;
            awaitingReceive = true;
        }
        else
        {
            incompleteBuffer.AddRange(buffer);
            // BinaryReader reads the four header bytes as a little-endian int.
            using (MemoryStream headerStream = new MemoryStream(incompleteBuffer.ToArray()))
            {
                using (BinaryReader reader = new BinaryReader(headerStream))
                {
                    // Safe to clear here because the MemoryStream holds its own copy from ToArray;
                    // this also resets offset to 0 for the body. The type must be set after Clear,
                    // which would reset it to -1.
                    Clear();
                    int packetType = reader.ReadInt32();
                    if (packetType < 0 || packetType >= sizes.Length)
                        throw new InvalidDataException("Unknown packet type: " + packetType);
                    currentPacketType = packetType;
                    currentPacketSize = sizes[currentPacketType];
                    return;
                }
            }
        }
    }

    private void Clear()
    {
        incompleteBuffer.Clear();
        currentPacketType = -1;
        currentPacketSize = 0;
        offset = 0;
    }

    /// <summary>
    /// A type with no case here, such as 8, has its body read off the stream and then discarded.
    /// </summary>
    public void InterpretPacket(int type, byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            using (BinaryReader reader = new BinaryReader(stream))
            {
                switch (type)
                {
                    case 0:
                        SyncTransformPacket stPacket = new SyncTransformPacket();
                        stPacket.FromBytes(data, stream, reader);
                        PlayerManager.instance.UpdatePrediction(stPacket);
                        break;
                    case 1:
                        ShootPacket shPacket = new ShootPacket();
                        shPacket.FromBytes(data, stream, reader);
                        PlayerManager.instance.Shoot(shPacket);
                        break;
                    case 2:
                        NewPlayerPacket npPacket = new NewPlayerPacket();
                        npPacket.FromBytes(data, stream, reader);
                        // Only the text before the first '#' is shown.
                        PlayerManager.instance.CreateNewPlayer(npPacket.p_index,npPacket.nickname.Split('#')[0], npPacket.position);
                        break;
                    case 3:
                        RTTPacket rttPacket = new RTTPacket();
                        rttPacket.FromBytes(data, stream, reader);
                        TickRateManager.instance.FinishSyncTimeStamp(rttPacket);
                        break;
                    case 4:
                        RegisterPacket rPacket = new RegisterPacket();
                        rPacket.FromBytes(data, stream, reader);
                        // The register reply carries the token, stored for the rest of the
                        // session.
                        ConnectionInfo.myToken = rPacket.nicknameToken;
                        Debug.Log("Token:" + ConnectionInfo.myToken );
                        break;
                    case 5:
                        PosCorrectionPacket pcPacket = new PosCorrectionPacket();
                        pcPacket.FromBytes(data, stream, reader);
                        // The server's corrected position moves the local player directly.
                        PlayerManager.instance.CorrectPlayer(pcPacket.position);
                        break;
                    case 6:
                        Console.WriteLine("Received Disconnection packet");
                        DisconnectionPacket dcPacket = new DisconnectionPacket();
                        dcPacket.FromBytes(data, stream, reader);
                        PlayerManager.instance.DestroyPlayer(dcPacket.id);
                        break;
                    case 7:
                        Console.WriteLine("Damage packet");
                        SetHealthPacket hpPacket = new SetHealthPacket();
                        hpPacket.FromBytes(data, stream, reader);
                        // The server's value reaches Health.InterpretHealth through PlayerManager
                        // and DamageResolver.
                        PlayerManager.instance.SetHealth(hpPacket.amount);
                        break;
                    case 9:
                        Console.WriteLine("EndGame");
                        GameEndPacket endPacket = new GameEndPacket();
                        endPacket.FromBytes(data, stream, reader);
                        // PlayerManager.EndGame disconnects and loads scene 3 or 4 depending on
                        // this flag.
                        PlayerManager.instance.EndGame(endPacket.value);
                        break;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Clearing the field makes Receive and SendNetMessage treat the connection as gone from then
    /// on.
    /// </summary>
    public void DisconnectPlayer(TcpClient client, NetworkStream stream)
    {
        stream.Close();
        client.Close();

        this.client = null;
        Debug.Log("Disconnected");
    }

    /// <summary>
    /// Works on the client field, so it expects a live client; PlayerManager.EndGame calls it
    /// before changing scenes.
    /// </summary>
    public void DisconnectPlayer()
    {
        NetworkStream stream = client.GetStream();
    
        stream.Close();
        client.Close();

        client = null;
        Debug.Log("Disconnected");
    }

    private void OnApplicationQuit()
    {
        Debug.Log("Ending connections");
        if (stream != null)
        {
            stream.Close();
        }
        // Close the client connection
        if (client != null)
        {
            client.Close();
        }

    }

    /// <summary>
    /// If the port does not parse, both IP and port fall back to the serialized values, so the
    /// menu's IP is replaced as well; for example Port "abc" connects to serverIP:serverPort.
    /// </summary>
    private void Awake()
    {
        if(!int.TryParse(ConnectionInfo.Port, out int port))
        {
            Debug.Log("Invalid port");
            ConnectionInfo.IP = serverIP;
            port = serverPort;
        }

        instance = this;
        try
        {
            // Connects synchronously; on failure client stays null, and Start's register send then
            // finds no connection and loads scene 2.
            client = new TcpClient(ConnectionInfo.IP, port);
            stream = client.GetStream();
            Debug.Log("Connected to server.");

        }
        catch (SocketException e)
        {
            Debug.LogError("SocketException: " + e);
        }
    }

    /// <summary>
    /// Runs after Awake has connected; the nickname is registered before clock sync starts.
    /// </summary>
    private void Start()
    {
        Debug.Log("Trying to send packet");
        RegisterPacket packet = new RegisterPacket(ConnectionInfo.nickname);
        SendNetMessage(packet, true, true);
        TickRateManager.instance.StartSyncTimeStamp();
    }

    /// <summary>
    /// Declared async void, so callers cannot await it or see failures. With no connection it
    /// always loads scene 2; a failed first write is retried up to five more times at 1-second
    /// intervals when retry is set, and critical then disconnects and loads scene 2.
    /// </summary>
    public async void SendNetMessage(BaseInfo baseInfo, bool retry,bool critical)
    {
        if (client == null || !client.Connected)
        {
            Debug.LogWarning("Not connected to server.");
            SceneManager.LoadScene(2);
            return;
        }

        byte[] data = baseInfo.ToBytes();

        try
        {
            await stream.WriteAsync(data, 0, data.Length);
        }
        catch (IOException e)
        {
            Debug.LogError("Failed to send message: " + e.Message);
            int attempts = 5;
            // With retry false the loop is skipped and the message is dropped after one failed
            // write.
            while (retry)
            {
                try
                {
                    await stream.WriteAsync(data, 0, data.Length);
                    return;
                }
                catch (IOException ex)
                {
                    Debug.LogError("Failed to send message: " + ex.Message);
                    attempts--;
                    if (attempts == 0)
                        break;
                    await Task.Delay(1000);
                }
            }
            if (critical)
            {
                DisconnectPlayer(client, client.GetStream());
                SceneManager.LoadScene(2);
            }
            // Logged on both the critical and non-critical failure paths.
            Debug.LogError("Impossible to send message :" + e.Message);
        }
    }

    public int GetId()
    {
        // Every outgoing packet that calls this carries id 0.
        return 0;
    }

    public long GetTimeStamp()
    {
        // Returns the clock synced with the server, not local time.
        return TickRateManager.instance.GetTimeStamp();
    }
}

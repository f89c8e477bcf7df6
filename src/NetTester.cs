/*
 * Standalone TCP test client: connects in Start, then each frame polls the socket for text and
 * sends a fixed test string when L is pressed, all as raw UTF-8.
 */
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/**
 * This class is responsible for connecting to the server and receiving messages
 */
public class NetTester : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist the one whose Awake ran last is kept.
    /// </summary>
    public static NetTester Instance;
    public string serverIP;
    public int serverPort;

    private TcpClient client;
    private NetworkStream stream;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        ConnectToServer();
    }

    void ConnectToServer()
    {
        try
        {
            // This constructor connects synchronously and blocks the frame until it succeeds or
            // fails; on failure client stays null and both send and read return early.
            client = new TcpClient(serverIP, serverPort);
            stream = client.GetStream();
            Debug.Log("Connected to server.");

        }
        catch (SocketException e)
        {
            Debug.LogError("SocketException: " + e);
        }
    }

    void SendNetMessage(string message)
    {
        if (client == null || !client.Connected)
        {
            Debug.LogWarning("Not connected to server.");
            return;
        }

        // The text is written without a length prefix or type header, so it does not follow
        // NetworkManager's framing.
        byte[] data = Encoding.UTF8.GetBytes(message);
        stream.Write(data, 0, data.Length);
        Debug.Log("Sent: " + message);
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
    /// Reads the input stream for messages,
    /// </summary>
    void ReadMessage()
    {
        // Also covers a failed connect, where stream was never set.
        if (client == null || !client.Connected)
        {
            return;
        }

        // Polling DataAvailable keeps Update from blocking; one read takes whatever has arrived up
        // to ReceiveBufferSize, which may be part of a message or several joined together.
        if (stream.DataAvailable)
        {
            byte[] data = new byte[client.ReceiveBufferSize];
            int bytesRead = stream.Read(data, 0, data.Length);
            string message = Encoding.UTF8.GetString(data, 0, bytesRead);
            Debug.Log("Received: " + message);
        }
    }

    private void Update()
    {
        ReadMessage();
        if (Input.GetKeyDown(KeyCode.L))
        {
            // Polled every frame after reading, so one key press sends exactly one message.
            SendNetMessage("O meu belo teste caça");
        }
    }
}

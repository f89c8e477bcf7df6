/*
 * Plays the game's scenes frame by frame while the test acts as the game's server over the
 * loopback listener from GameTest, reading what the client sends and feeding packets back. Most
 * tests start with Join, which loads scene 1 and takes the registration and first clock-sync
 * packets. They then script the exchange with Send, Read and Drain, and use Until to wait on state
 * the client shows: objects found by name, UI texts, the player's transform and NetworkManager
 * fields. Input comes from Engine.Axis and Engine.Press, and Dispose resets the axes and closes
 * the connection after each test.
 */
using MelroVik;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>What the game does in play, from the menu to the end, through the scenes of example/.</summary>
public class GameplayTests : GameTest
{
    /// <summary>
    /// Looked up by name on each access, so it follows whichever scene is loaded at the time.
    /// </summary>
    static Transform Player => Find("Player").transform;
    static List<GameObject> NetworkedPlayers => Engine.objects.Where(g => g.name == "NetworkedPlayer(Clone)").ToList();

    [Fact]
    public void JoinRegistersSyncsTheClockAndTakesTheToken()
    {
        (ConnectionInfo.IP, ConnectionInfo.Port, ConnectionInfo.myToken) = ("nowhere", "", null);
        // The port is empty and the address is not usable, so this load checks only that the scene
        // falls back to 127.0.0.1.
        Engine.Load(1);
        Frames(1);
        Assert.Equal("127.0.0.1", ConnectionInfo.IP);

        RTTPacket rtt = Join("Ann");
        Send(new RegisterPacket("Ann"));
        // The reply echoes the client's own stamp with a server time of 1,000,000, and the
        // client's clock is then expected to pass 999,000.
        Send(new RTTPacket(rtt.client_timeStamp, 1_000_000));
        // The token is the nickname padded with '#' to 16 characters: "Ann" plus 13 '#'.
        Assert.True(Until(() => ConnectionInfo.myToken == "Ann#############"));
        Assert.True(Until(() => NetworkManager.instance.GetTimeStamp() > 999_000));

        Thread.Sleep(500);
        Drain();
        // Packets piled up during the wait are dropped first, so the next RTTPacket read is the
        // one this call makes the client send.
        TickRateManager.instance.StartSyncTimeStamp();
        Send(new RTTPacket(Read<RTTPacket>().client_timeStamp, 2_000_000));
        Assert.True(Until(() => NetworkManager.instance.GetTimeStamp() > 1_999_000));
        // The clock must move to the new server time and sit no more than 200 above it, not keep
        // running on from the first sync.
        Assert.True(NetworkManager.instance.GetTimeStamp() < 2_000_200);

        // The nickname is cut to 16 characters and the non-ASCII ë arrives as '?'. The second Join
        // reloads the scene on a new connection.
        Join("Zoë Abcdefghijklmnop", "Zo? Abcdefghijkl");
    }

    [Fact]
    public void ReceivesSplitAndBackToBackPacketsAndStopsAtAnUnknownType()
    {
        Join();
        byte[] newPlayer = new NewPlayerPacket(1, "Bob", new Vector3(3, 1.5f, 0)).ToBytes();
        // Only 2 of the 4 type bytes go out first, so the client must hold them and join the rest
        // on. The remainder comes in one write with a whole PosCorrectionPacket behind it.
        stream.Write(newPlayer, 0, 2);
        Frames(5);
        stream.Write(newPlayer.Skip(2).Concat(new PosCorrectionPacket(new Vector3(2, 1.5f, 2)).ToBytes()).ToArray());
        Assert.True(Until(() => NetworkedPlayers.Count == 1 && Player.position == new Vector3(2, 1.5f, 2)));

        // Type 42 has no packet class, since types run from 0 to 9. After it the client stops
        // reading, so the correction sent next must leave the player where he was.
        stream.Write(BitConverter.GetBytes(42));
        Frames(5);
        Send(new PosCorrectionPacket(new Vector3(-2, 1.5f, -2)));
        Frames(10);
        Assert.Equal(new Vector3(2, 1.5f, 2), Player.position);
    }

    [Fact]
    public void AnotherPlayerJoinsAndLeaves()
    {
        Join();
        TextMeshProUGUI list = Find("playersText").GetComponent<TextMeshProUGUI>();
        Send(new NewPlayerPacket(1, "Bob", new Vector3(3, 1.5f, 0)));
        Send(new NewPlayerPacket(2, "Abcdefghijklmnop", new Vector3(6, 1.5f, 0)));
        // Names appear in join order, one per line under the heading, and the 16-character name
        // shows whole.
        Assert.True(Until(() => list.text == "In World Players:\nBob\nAbcdefghijklmnop"));
        Assert.Equal(new[] { 3f, 6f }, NetworkedPlayers.Select(g => g.transform.position.x));

        Send(new DisconnectionPacket(1));
        Assert.True(Until(() => list.text == "In World Players:\nAbcdefghijklmnop"));
        Assert.Equal(6f, Assert.Single(NetworkedPlayers).transform.position.x);
    }

    [Fact]
    public void AnotherPlayerMovesAndShoots()
    {
        Join();
        Send(new NewPlayerPacket(1, "Bob", new Vector3(3, 1.5f, 0)));
        Assert.True(Until(() => NetworkedPlayers.Count == 1));
        Transform bob = NetworkedPlayers[0].transform;
        // Bob is at x 3 and the update says x 4. He must glide there, passing 3.2 while still
        // under 3.9, then settle within 0.1 of 4 with the y rotation of 90.
        Send(new SyncTransformPacket(new Vector3(4, 1.5f, 0), Vector3.zero, new Vector3(0, 90, 0), 0, 1));
        Assert.True(Until(() => bob.position.x > 3.2f));
        Assert.True(bob.position.x < 3.9f);
        Assert.True(Until(() => MathF.Abs(bob.position.x - 4) < 0.1f));
        Assert.Equal(90, bob.rotation.eulerAngles.y, 1);

        // A jump from 4 to 20 is placed at once rather than glided: as soon as he is past 4.1 he
        // is exactly at 20.
        Send(new SyncTransformPacket(new Vector3(20, 1.5f, 0), Vector3.zero, Vector3.zero, 0, 1));
        Assert.True(Until(() => bob.position.x > 4.1f));
        Assert.Equal(new Vector3(20, 1.5f, 0), bob.position);
        Send(new SyncTransformPacket(new Vector3(-10, -3, 0), Vector3.zero, Vector3.zero, 0, 1));
        Assert.True(Until(() => bob.position.x == -10));
        Send(new SyncTransformPacket(new Vector3(-11, -3, 0), Vector3.zero, Vector3.zero, 0, 1));
        Assert.True(Until(() => bob.position.x < -10.9f));

        // A shot from the other player makes the client spawn a bullet of its own.
        Send(new ShootPacket(new Vector3(20, 1.5f, 1.5f), new Vector3(0, 0, 1), 0, 1));
        Assert.True(Until(() => Find("Bullet(Clone)") != null));
    }

    [Fact]
    public void HealthBarDeathAndRevive()
    {
        Join();
        // The syncs sent since joining are dropped, so the server.Available check further down
        // starts from zero.
        Drain();
        Image bar = Find("healthBar").GetComponent<Image>();
        Send(new SetHealthPacket(50));
        // Health 50 fills the bar to 0.5, so the bar shows health out of 100.
        Assert.True(Until(() => bar.fillAmount == 0.5f));

        Send(new SetHealthPacket(0));
        Assert.True(Until(() => NetworkManager.instance.isDead));
        // While dead, holding forward and pressing fire for 30 frames must send nothing: no sync
        // and no shot.
        Engine.Axis("Vertical", 1);
        Engine.Press("Fire1");
        Frames(30);
        Assert.Equal(0, server.Available);

        Send(new SetHealthPacket(100));
        // Health 100 revives the player, and the forward axis still held now moves him, so the
        // first packet is a sync with z above 0.
        Assert.True(Read<SyncTransformPacket>().position.z > 0);
        Assert.False(NetworkManager.instance.isDead);
    }

    [Fact]
    public void GameEndLoadsWonOrLost()
    {
        Join();
        Send(new GameEndPacket(true));
        // A win loads scene 3 and a loss scene 4. The second Join loads the game scene again on a
        // new connection for the loss.
        Assert.True(Until(() => Engine.scene == 3));
        Join();
        Send(new GameEndPacket(false));
        Assert.True(Until(() => Engine.scene == 4));
    }

    [Fact]
    public void MoveJumpOnlyOnTheGroundAndLook()
    {
        Join();
        Rigidbody body = Player.GetComponent<Rigidbody>();
        Engine.Axis("Vertical", 1);
        Frames(30);
        Engine.Axis("Vertical", 0);
        Assert.True(Player.position.z > 1);

        Engine.Press("Jump");
        // A zero-length frame, after which the test expects the jump's vertical speed of 5 with no
        // gravity taken off yet.
        Engine.Frame(0);
        Assert.Equal(5, body.velocity.y, 1);
        // Falling by about 0.16 per 1/60 s frame, the speed first drops below 0.1 after 30 frames,
        // at the top of the jump and still in the air. So the second press must not jump.
        Assert.True(Until(() => MathF.Abs(body.velocity.y) < 0.1f));
        Engine.Press("Jump");
        Engine.Frame(0);
        Assert.True(body.velocity.y < 0.1f);

        Engine.Axis("Mouse X", 10);
        Engine.Axis("Mouse Y", 5);
        Engine.Frame(0);
        // Both turns come out at twice the axis value: Mouse X 10 turns the body to yaw 20, and
        // Mouse Y 5 pitches the camera up to -10, reported as 350.
        Assert.Equal(new Vector3(0, 20, 0), Player.rotation.eulerAngles);
        Assert.Equal(new Vector3(350, 20, 0), Find("Camera").transform.rotation.eulerAngles);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void SendsItsTransformOnlyWhenItChanged()
    {
        Join();
        // Right after joining, the client sends its starting position. Standing still for 20
        // frames must then send nothing more.
        Assert.Equal(new Vector3(0, 1.5f, 0), Read<SyncTransformPacket>().position);
        Frames(20);
        Assert.Equal(0, server.Available);
        Engine.Axis("Vertical", 1);
        // Holding forward gives a sync with forward speed 5, and a later sync shows the position
        // past 0.1.
        Assert.Equal(5, Read<SyncTransformPacket>().velocity.z, 1);
        Assert.True(Read<SyncTransformPacket>().position.z > 0.1f);
    }

    [Fact]
    public void ShootsAndTheBulletHitsOrExpires()
    {
        Join();
        Drain();
        Engine.Press("Fire1");
        Frames(1);
        Assert.NotNull(Find("Bullet(Clone)"));
        // The shot starts 1.5 ahead of the player at the origin. After 200 frames, over three
        // seconds, a bullet with nothing in its way is gone.
        Assert.Equal(new Vector3(0, 1.5f, 1.5f), Read<ShootPacket>().position);
        Frames(200);
        Assert.Null(Find("Bullet(Clone)"));

        Send(new NewPlayerPacket(1, "Bob", new Vector3(0, 1.5f, 6)));
        Assert.True(Until(() => NetworkedPlayers.Count == 1));
        Engine.Press("Fire1");
        Read<ShootPacket>();
        // With Bob 6 ahead, the next shot is reported and then a DamagePacket naming Bob's id 1,
        // and the bullet is removed.
        Assert.Equal(1, Read<DamagePacket>().id);
        Assert.Null(Find("Bullet(Clone)"));
    }

    [Fact]
    public void ConnectionLostMenuAndGetReady()
    {
        Join();
        Find("ready").GetComponent<Button>().onClick();
        Frames(1);
        Assert.Null(Find("getReadyScreen"));

        // Closing the server side makes the client load scene 2, which frees the cursor, and its
        // menu button goes back to scene 0.
        server.Close();
        Assert.True(Until(() => Engine.scene == 2));
        Frames(1);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Find("menu").GetComponent<Button>().onClick();
        Assert.True(Until(() => Engine.scene == 0));
    }

    [Fact]
    public void TestersSceneGravityAndNetTester()
    {
        Engine.Load(5);
        // Set before the first frame, so the tester's connection reaches the test's listener.
        Find("NetTester").GetComponent<NetTester>().serverPort = Port;
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        Frames(1);
        server = listener.AcceptTcpClient();
        stream = server.GetStream();
        Engine.Press("L");
        // The text has 21 characters, but ç takes two bytes in UTF-8, making 22. The reply "hi" is
        // caught through the redirected console.
        Assert.Equal("O meu belo teste caça", System.Text.Encoding.UTF8.GetString(ReadBytes(22)));
        stream.Write("hi"u8);
        Assert.True(Until(() => output.ToString().Contains("Received: hi")));
        Console.SetOut(console);

        Transform cube = Find("GravityTester").transform;
        // After 120 frames, two seconds, the cube must have come to rest at y 1 without turning.
        Frames(120);
        Assert.True(cube.rotation == Quaternion.identity);
        Assert.Equal(1, cube.position.y, 2);
    }

    [Fact]
    public void NetTestKeysSendSamplePackets()
    {
        Join();
        Drain();
        Engine.Press("L");
        Engine.Press("K");
        Engine.Press("J");
        // L, K and J each send a fixed sample packet, read back in this order. The new player's
        // nickname arrives padded with '#' to 16 characters.
        Assert.Equal(new Vector3(1, 2, 3), Read<SyncTransformPacket>().position);
        Assert.Equal(new Vector3(4, 5, 6), Read<ShootPacket>().dir);
        Assert.Equal("Porra###########", Read<NewPlayerPacket>().nickname);
    }
}

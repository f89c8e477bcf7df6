using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scenes in code, as Unity's scene files would: the objects, their components and
/// their [SerializeField] values. Scene numbers are the ones the scripts load.
/// </summary>
public static class Scenes
{
    public static void Install() => Engine.scenes = new Action[] { Menu, Game, () => End("Connection lost"), () => End("You won"), () => End("You lost"), Testers };

    /// <summary>The active object of the current scene with that name, or null.</summary>
    public static GameObject Find(string name) => Engine.objects.LastOrDefault(g => g.name == name && g.activeInHierarchy);

    static GameObject Object(string name, Vector3 position = default, Vector3? scale = null, string tag = "Untagged", int layer = 0)
    {
        GameObject g = new GameObject(name) { tag = tag, layer = layer };
        g.transform.position = position;
        g.transform.localScale = scale ?? new Vector3(1, 1, 1);
        return g;
    }

    static T Text<T>(string name, string text) where T : Component, new()
    {
        T field = Object(name).AddComponent<T>();
        typeof(T).GetField("text").SetValue(field, text);
        return field;
    }

    static void Button(string name, Action onClick, Transform parent = null)
    {
        GameObject g = Object(name);
        g.AddComponent<Button>().onClick = onClick;
        g.transform.SetParent(parent);
    }

    static Rigidbody Body(GameObject g, bool gravity)
    {
        g.AddComponent<BoxCollider>();
        Rigidbody rb = g.AddComponent<Rigidbody>();
        rb.useGravity = gravity;
        return rb;
    }

    static void Ground() => Object("Ground", scale: new Vector3(50, 1, 50), layer: 3).AddComponent<BoxCollider>();

    static void Menu()
    {
        MainMenu menu = Object("menu").AddComponent<MainMenu>().With(
            "ip", Text<TMP_InputField>("ip", ""), "port", Text<TMP_InputField>("port", ""), "nickname", Text<TMP_InputField>("nickname", ""));
        Button("connect", menu.OnConnectedPressed);
    }

    static void Game()
    {
        GameObject bullet = Object("Bullet", scale: new Vector3(0.2f, 0.2f, 0.2f));
        Body(bullet, false);
        bullet.AddComponent<BulletScript>().With("lifeTime", 3f);
        bullet.SetActive(false);

        GameObject networked = Object("NetworkedPlayer", scale: new Vector3(1, 2, 1), tag: "Player");
        Body(networked, false);
        NetworkController controller = networked.AddComponent<NetworkController>();
        networked.AddComponent<PredictionMovement>().With("thresholdDistance", 0.1f, "snappingDistance", 3f);
        networked.AddComponent<ShootScript>().With("bullet", bullet, "bulletSpeed", 20f);
        networked.AddComponent<DamageResolver>().With("networkController", controller);
        networked.SetActive(false);

        Ground();
        GameObject player = Object("Player", new Vector3(0, 1.5f, 0), new Vector3(1, 2, 1), "Player");
        Body(player, true);
        GameObject camera = Object("Camera", new Vector3(0, 2.2f, 0), tag: "MainCamera");
        camera.transform.SetParent(player.transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().With("sensivity", 2f);
        PlayerController playerController = player.AddComponent<PlayerController>().With("speedV", 5f, "speedH", 5f, "jumpForce", 5f, "cameraOb", camera);
        player.AddComponent<ShootScript>().With("bullet", bullet, "bulletSpeed", 20f);
        player.AddComponent<SyncTransform>();
        Health health = player.AddComponent<Health>().With("maxHealth", 100f);
        player.AddComponent<DamageResolver>().With("healthScript", health);

        GameObject getReady = Object("getReadyScreen");
        getReady.AddComponent<TextMeshProUGUI>().text = "Get ready";
        GameObject managers = Object("managers");
        UIManager ui = managers.AddComponent<UIManager>().With("playersText", Text<TextMeshProUGUI>("playersText", "In World Players:"),
            "healthBar", Object("healthBar").AddComponent<Image>(), "getReadyScreen", getReady);
        Button("ready", ui.TurnOffGetReady, getReady.transform);
        managers.AddComponent<NetworkManager>().With("serverIP", "127.0.0.1", "serverPort", 7777);
        managers.AddComponent<TickRateManager>().With("tickRate", 20f);
        managers.AddComponent<PlayerManager>().With("playerController", playerController, "networkedPlayer", networked);
        managers.AddComponent<NetTestRequester>();
    }

    static void End(string text)
    {
        Text<TextMeshProUGUI>("text", text);
        MySceneManager manager = Object("sceneManager").AddComponent<MySceneManager>();
        Button("menu", () => manager.LoadScene(0));
    }

    static void Testers()
    {
        NetTester tester = Object("NetTester").AddComponent<NetTester>();
        tester.serverIP = "127.0.0.1";
        tester.serverPort = 7778;
        Ground();
        GameObject cube = Object("GravityTester", new Vector3(0, 2.5f, 0));
        cube.transform.rotation = Quaternion.Euler(0, 0, 30);
        Body(cube, false);
        cube.AddComponent<GravityTester>();
    }
}
